/*
 * Holds the game library's current show and sort settings and updates them from one change event
 * at a time. Two flags choose whether games and software are shown, and three flags pick the sort
 * order; each sort case sets one sort flag and clears the other two.
 */
namespace SnapdragonControl
{
    public class GameModelFilters
    {
        /// <summary>
        /// Defaults show both games and software, sorted by last played.
        /// </summary>
        public bool SortByLastPlayed = true;
        public bool SortAlphabetical = false;
        public bool SelectGames = true;
        public bool SelectSoftware = true;
        public bool SortByCreationDate = false;
        /// <summary>
        /// Filter cases touch only the selection flags and sort cases only the sort flags, so
        /// changing a filter keeps the current sort order. A value matching no case leaves every
        /// field unchanged.
        /// </summary>
        public void UpdateFilters(Events.GameLibraryFilterChanges changes)
        {
            switch (changes)
            {
                case Events.GameLibraryFilterChanges.FilterAll:
                    SelectGames = true;
                    SelectSoftware = true;
                    break;

                case Events.GameLibraryFilterChanges.FilterGames:
                    SelectGames = true;
                    SelectSoftware = false;
                    break;

                case Events.GameLibraryFilterChanges.FilterSoftware:
                    SelectGames = false;
                    SelectSoftware = true;
                    break;

                case Events.GameLibraryFilterChanges.SortByLastPlayed:
                    SortByLastPlayed = true;
                    SortAlphabetical = false;
                    SortByCreationDate = false;
                    break;

                case Events.GameLibraryFilterChanges.SortByAlphabetical:
                    SortAlphabetical = true;
                    SortByLastPlayed = false;
                    SortByCreationDate = false;
                    break;

                case Events.GameLibraryFilterChanges.SortByCreationDate:
                    SortByCreationDate = true;
                    SortByLastPlayed = false;
                    SortAlphabetical = false;
                    break;
            }
        }
    }
}
