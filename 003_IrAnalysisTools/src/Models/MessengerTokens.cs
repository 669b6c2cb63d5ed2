/*
 * Holds string keys that identify message channels, such as file selection, folder rename, report
 * save and window events. Each key is set to a new random GUID string when the class is first
 * used. The values therefore differ on every run and only match within one process. They must be
 * read from these properties rather than written literally or persisted. The setters are public,
 * so reassigning one changes the key for every later reader.
 */
using System;

namespace IrAnalysisTools.Models
{
    public static class MessengerTokens
    {
        /// <summary>
        /// Each GUID is distinct, so no two channels share a key even though all are plain strings.
        /// </summary>
        public static string OnFileSelected { get; set; } = Guid.NewGuid().ToString();
        public static string OnFileClicked { get; set; } = Guid.NewGuid().ToString();
        public static string OnFolderRenamed { get; set; } = Guid.NewGuid().ToString();
        public static string OnReportSaved { get; set; } = Guid.NewGuid().ToString();
        public static string OnFolderRemoved { get; set; } = Guid.NewGuid().ToString();

        public static string OnMainWindowShow { get; set; } = Guid.NewGuid().ToString();
        public static string OnAnalysisWindowReload { get; set; } = Guid.NewGuid().ToString();

        public static string OnPageCanvasSelectionChanged { get; set; } = Guid.NewGuid().ToString();

        public static string OnIconChanged { get; set; } = Guid.NewGuid().ToString();

        public static string OnFileCopyed { get; set; } = Guid.NewGuid().ToString();

        public static string OnFolderCreateStart { get; set; } = Guid.NewGuid().ToString();
        public static string OnFolderCreateStop { get; set; } = Guid.NewGuid().ToString();

        public static string OnAnalysisWindowCollapased { get; set; } = Guid.NewGuid().ToString();
    }
}
