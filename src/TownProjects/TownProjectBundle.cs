/*
 * Groups town project tags into a bundle with a second description. It can resolve them to assets
 * in tag order, and a debug helper marks every project done.
 */
namespace TownProjects
{
    [System.Serializable]
    public class TownProjectBundle
    {
        public TownProjectTag[] projects;

        public string description2;

        public TownProject[] GetProjects()
        {
            TownProject[] result = new TownProject[projects.Length];
            for (int i = 0; i < result.Length; i++)
            {
                // Each tag resolves through TownProject.Get, so the result has the same length and
                // order as projects.
                result[i] = TownProject.Get(projects[i]);
            }

            return result;
        }

        private bool ProjectIsPlaceholder(TownProjectTag tp)
        {
            return tp.ToString().ToLower().Contains("placeholder");
        }

        public void FinishAllProjects_Debug()
        {
            for (int i = 0; i < projects.Length; i++)
            {
                TownProjectState.Get(projects[i], true).BeDone();
            }
        }
    }
}
