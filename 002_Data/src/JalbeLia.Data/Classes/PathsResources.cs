/*
 * Keeps shared static state for indexes and file locations: IndexResources holds two mutable
 * integers, and PathsResources pairs settable path fields with constant folder, file and name
 * parts.
 */
namespace JalbeLia.Data.Classes
{
    public static class IndexResources
    {
        /// <summary>
        /// Static int fields start at zero and are shared across the whole process.
        /// </summary>
        public static int SurveyIndex;
        public static int PublicationIndex;
    }

    public static class PathsResources
    {
        /// <summary>
        /// These path fields stay null until something assigns them.
        /// </summary>
        public static string StyleSheetHeaderPath;
        public static string DbPath;

        public static string CurrentSurveyImagesPath;

        /// <summary>
        /// Folder names end with a slash so a file name can be appended directly.
        /// </summary>
        public const string DatabaseFolderName = "Database/";
        public const string StyleSheetHeadersFolderName = "StyleSheetHeaders/";
        public const string SurveysImagesFolderName = "SurveysImages/";
        public const string ImageExtentionType = ".png";
        public const string DesignObjectImage = "DesignObjectImage";
        public const string VasLeftFlag = "LeftFlag";
        public const string VasRightFlag = "RightFlag";
        public static string JalbeLiaLogFilePath;
        public const string JalbeLiaLogFolderName = "JalbeLia";
        public const string JalbeLiaLogFileName = "JalbeLiaLog.txt";
    }
}
