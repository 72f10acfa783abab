using System.Text.RegularExpressions;

namespace DrillExplorer
{
    /// <summary>
    /// Static DRUtils class
    /// </summary>
    public static class DRUtils
    {
        /// <summary>
        /// Attempt to extract file extension
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <returns>The file's extension</returns>
        public static string GetExtension(string filePath)
        {
            string extension = "";
            string pathWithoutExtension = "";

            // Greedy group 1 takes everything up to the last dot. An optional trailing backtick is
            // ignored, so "a/b.json`" gives "json".
            string pattern = @"(.*)\.([a-zA-Z0-9-_]*)`?$";

            Match match = Regex.Match(filePath, pattern);

            // With no dot the extension stays "".
            if (match.Success)
            {
                extension = match.Groups[2].Value;
                pathWithoutExtension = match.Groups[1].Value;
            }

            // Hack to support  Drill views that are supposed to end in .view.drill
            if (extension.ToUpper().Equals("DRILL"))
            {
                // This check verifies whether file extionsion is really .view.drill
                // because pathWithoutExtension now contains path/to/file.view.
                string formattedViewRegex = @".*\.view$";

                // Anchored at the end, so a ".view" in a folder name does not count.
                match = Regex.Match(pathWithoutExtension, formattedViewRegex);

                // This is a view
                if (match.Success)
                {
                    // For "dir/x.view.drill" the result is "view.drill"; for "dir/x.drill" it
                    // stays "drill".
                    extension = "view.drill";
                }
            }

            return extension;
        }
    }
}
