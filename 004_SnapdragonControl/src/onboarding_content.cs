using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SnapdragonControl
{
    public class OnboardingCallout
    {
        // All positions are fractions (0.0-1.0) of the slide image width/height, so
        // callouts stay anchored to the right screen element when the window resizes.
        public double XFraction { get; set; }
        public double YFraction { get; set; }
        public CalloutPointerDirection Pointer { get; set; }
        public string Text { get; set; } = string.Empty;
        /// <summary>
        /// Width limit for the callout text; 180 is used when none is given.
        /// </summary>
        public double MaxWidth { get; set; } = 180.0;
    }

    public class OnboardingSlide
    {
        public string ImageSource { get; set; } = string.Empty;
        /// <summary>
        /// Starts as an empty list rather than null, so a slide with no callouts can be enumerated
        /// directly.
        /// </summary>
        public List<OnboardingCallout> Callouts { get; set; } = new List<OnboardingCallout>();
    }

    /// <summary>
    /// Supplies the first-run tutorial slides. Each call builds a new collection, so callers can
    /// edit it without changing the defaults.
    /// </summary>
    public static class OnboardingContent
    {
        // Starter set: 5 slides, highlight callouts left empty.
        public const int CurrentContentVersion = 1;
        public const int MaxSlides = 10;

        public static ObservableCollection<OnboardingSlide> BuildDefaultSlides()
        {
            string baseUri = "ms-appx:///Assets/Onboarding/";
            return new ObservableCollection<OnboardingSlide>
            {
                new OnboardingSlide { ImageSource = baseUri + "slide1.png", Callouts = new List<OnboardingCallout>() },
                new OnboardingSlide { ImageSource = baseUri + "slide2.png", Callouts = new List<OnboardingCallout>() },
                new OnboardingSlide { ImageSource = baseUri + "slide3.png", Callouts = new List<OnboardingCallout>() },
                new OnboardingSlide { ImageSource = baseUri + "slide4.png", Callouts = new List<OnboardingCallout>() },
                new OnboardingSlide { ImageSource = baseUri + "slide5.png", Callouts = new List<OnboardingCallout>() }
            };
        }
    }
}

namespace SnapdragonControl
{
    /// <summary>
    /// The side of a callout that points at its screen element.
    /// </summary>
    public enum CalloutPointerDirection
    {
        None,
        Left,
        Top,
        Right,
        Bottom,
    }
}
