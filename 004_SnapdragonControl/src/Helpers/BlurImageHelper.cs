using System;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Windows.Graphics.Imaging;
using System.IO;

namespace SnapdragonControl.Helpers
{
    /// <summary>
    /// Helper class for generating blurred versions of images.
    /// Uses original image resolution and a Gaussian blur.
    /// </summary>
    public static class BlurImageHelper
    {
        // Blur settings - 30 for frosted glass effect
        private const float BLUR_AMOUNT = 30f;
        /// <summary>
        /// Both overloads of GetBlurredImagePath rebuild names with this suffix, so changing it
        /// orphans every blurred file already on disk.
        /// </summary>
        private const string BLUR_SUFFIX = "_blurred.png";

        /// <summary>
        /// Generates a blurred version of an image and saves it to the same directory.
        /// Returns the path to the blurred image, or null if failed.
        /// </summary>
        /// <param name="sourceImagePath">Full path to the source image</param>
        /// <returns>Path to the blurred image file, or null if failed</returns>
        public static async Task<string> GenerateBlurredImageAsync(string sourceImagePath)
        {
            try
            {
                // A missing or empty path yields null rather than an exception, the same result
                // callers get for any failure below.
                if (string.IsNullOrEmpty(sourceImagePath) || !File.Exists(sourceImagePath))
                {
                    return null;
                }

                var directory = Path.GetDirectoryName(sourceImagePath);
                var filename = Path.GetFileNameWithoutExtension(sourceImagePath);
                // The source extension is dropped, so "cover.jpg" and "cover.png" in one folder
                // both map to "cover_blurred.png" and overwrite each other.
                var blurredPath = Path.Combine(directory, filename + BLUR_SUFFIX);

                // Skip if blurred version already exists and is newer than source
                if (File.Exists(blurredPath))
                {
                    var sourceTime = File.GetLastWriteTime(sourceImagePath);
                    var blurredTime = File.GetLastWriteTime(blurredPath);
                    // The cached copy is reused when it is at least as new as the source, so an
                    // edited source image triggers a fresh blur.
                    if (blurredTime >= sourceTime)
                    {
                        return blurredPath;
                    }
                }

                // Load the source image
                var sourceFile = await StorageFile.GetFileFromPathAsync(sourceImagePath);
                using var stream = await sourceFile.OpenAsync(FileAccessMode.Read);

                // Use shared device for efficiency
                var device = CanvasDevice.GetSharedDevice();
                using var sourceBitmap = await CanvasBitmap.LoadAsync(device, stream);

                // Create blur effect
                var blurEffect = new GaussianBlurEffect
                {
                    Source = sourceBitmap,
                    BlurAmount = BLUR_AMOUNT,
                    BorderMode = EffectBorderMode.Hard,
                    Optimization = EffectOptimization.Speed
                };

                // Create render target at original size
                using var renderTarget = new CanvasRenderTarget(
                    device,
                    sourceBitmap.SizeInPixels.Width,
                    sourceBitmap.SizeInPixels.Height,
                    sourceBitmap.Dpi);

                // Draw blurred image to render target
                using (var ds = renderTarget.CreateDrawingSession())
                {
                    ds.DrawImage(blurEffect);
                }

                // Save to file
                var outputFolder = await StorageFolder.GetFolderFromPathAsync(directory);
                // ReplaceExisting is needed because a stale blurred file from an older source is
                // regenerated in place.
                var outputFile = await outputFolder.CreateFileAsync(
                    Path.GetFileName(blurredPath),
                    CreationCollisionOption.ReplaceExisting);

                using var outputStream = await outputFile.OpenAsync(FileAccessMode.ReadWrite);
                await renderTarget.SaveAsync(outputStream, CanvasBitmapFileFormat.Png);

                Logger.Get.Info($"Generated blurred image: {blurredPath}");

                return blurredPath;
            }
            catch (Exception ex)
            {
                // Every exception is swallowed and logged, so callers only ever see null and must
                // treat it as "no background".
                Logger.Get.Error("Failed to generate blurred image for '{0}': {1}",
                    sourceImagePath, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Saves a StorageItemThumbnail to a file and generates a blurred version.
        /// </summary>
        /// <param name="thumbnail">The thumbnail stream</param>
        /// <param name="saveDirectory">Directory to save the image</param>
        /// <param name="appName">Name to use for the files (without extension)</param>
        /// <returns>Path to the blurred image, or null if failed</returns>
        public static async Task<string> SaveThumbnailAndGenerateBlurAsync(
            StorageItemThumbnail thumbnail,
            string saveDirectory,
            string appName)
        {
            try
            {
                // Any missing argument yields null before a directory or file is created.
                if (thumbnail == null || string.IsNullOrEmpty(saveDirectory) || string.IsNullOrEmpty(appName))
                {
                    return null;
                }

                // This succeeds without change when the directory already exists.
                Directory.CreateDirectory(saveDirectory);

                // Save as PNG initially
                var originalPath = Path.Combine(saveDirectory, appName + ".png");

                // Load and save the thumbnail
                var device = CanvasDevice.GetSharedDevice();
                // The thumbnail is decoded through Win2D and re-encoded as PNG below, whatever
                // format the shell handed over.
                using var bitmap = await CanvasBitmap.LoadAsync(device, thumbnail.AsStream().AsRandomAccessStream());

                var folder = await StorageFolder.GetFolderFromPathAsync(saveDirectory);
                var file = await folder.CreateFileAsync(Path.GetFileName(originalPath), CreationCollisionOption.ReplaceExisting);

                using (var stream = await file.OpenAsync(FileAccessMode.ReadWrite))
                {
                    await bitmap.SaveAsync(stream, CanvasBitmapFileFormat.Png);
                }

                Logger.Get.Info($"Saved thumbnail image: {originalPath}");

                // Generate blurred version
                var blurredPath = await GenerateBlurredImageAsync(originalPath);

                // Delete the original unblurred version — we only need the blurred one
                File.Delete(originalPath);

                // The original is deleted even when blurring failed, so a null result leaves
                // nothing behind in the folder.
                return blurredPath;
            }
            catch (Exception ex)
            {
                Logger.Get.Error("Failed to save thumbnail and generate blur for '{0}': {1}",
                    appName, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Checks if a blurred version exists for the given image and returns its path.
        /// </summary>
        /// <param name="sourceImagePath">Full path to the source image</param>
        /// <returns>Path to blurred image if exists, otherwise null</returns>
        public static string GetBlurredImagePath(string sourceImagePath)
        {
            if (string.IsNullOrEmpty(sourceImagePath))
                return null;

            var directory = Path.GetDirectoryName(sourceImagePath);
            var filename = Path.GetFileNameWithoutExtension(sourceImagePath);
            var blurredPath = Path.Combine(directory, filename + BLUR_SUFFIX);

            // Only existence is checked here, not freshness against the source.
            return File.Exists(blurredPath) ? blurredPath : null;
        }

        /// <summary>
        /// Checks if a pre-generated blurred image exists for the given game folder.
        /// Returns the path if found, null otherwise.
        /// </summary>
        public static string GetBlurredImagePath(string saveDirectory, string appName)
        {
            // This matches the name SaveThumbnailAndGenerateBlurAsync writes: appName plus the
            // suffix, with no extension in between.
            var blurredPath = Path.Combine(saveDirectory, appName + BLUR_SUFFIX);
            return File.Exists(blurredPath) ? blurredPath : null;
        }
    }
}
