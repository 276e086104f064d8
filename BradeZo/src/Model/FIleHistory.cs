/*
 * Keeps a most-recent-first list of file paths, capped at twenty by Add, and persists it as a JSON
 * array of strings. Load fills the list from the file, Add moves or inserts a path at the front
 * and rewrites the whole file, and GetFileNames pairs each path with its bare name; all three run
 * under one lock on the shared instance.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BradeZo.Model
{
    public class FileHistory
    {
        public static FileHistory Instance => instance;
        static FileHistory instance = new FileHistory();

        public List<string> FilePaths { get; set; } = new List<string>();

        private readonly object _lock = new object();

        /// <summary>
        /// The history file sits in a Temp subfolder of the directory returned by
        /// Associate.GetApplicationDirectory; if writing there throws, the error is swallowed and
        /// only the in-memory list changes.
        /// </summary>
        private string path = Associate.GetApplicationDirectory() + "\\Temp\\fileHistory.json";
        /// <summary>
        /// Returns (name without extension, full path) pairs in list order, so the newest entry
        /// comes first; the pairs go into a new list, so adding to or removing from the result
        /// leaves FilePaths unchanged.
        /// </summary>
        public List<(string, string)> GetFileNames()
        {
            var fileNames = new List<(string, string)>();

            lock (_lock)
            {
                foreach (var filePath in FilePaths)
                {
                    var fileName = Path.GetFileNameWithoutExtension(filePath);
                    fileNames.Add((fileName, filePath));
                }
                return fileNames;
            }
        }
        /// <summary>
        /// Appends to FilePaths without clearing it first, and only paths whose files still exist
        /// are kept; a missing history file adds nothing, and a parse error is swallowed, keeping
        /// whatever was added before it.
        /// </summary>
        public void Load()
        {
            lock (_lock)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        var jsonContent = File.ReadAllText(path);
                        var jArray = JArray.Parse(jsonContent);
                        foreach (var jItem in jArray)
                        {
                            string filePath = jItem.ToString();
                            if (File.Exists(filePath))//없어진게 아니면
                            {
                                FilePaths.Add(jItem.ToString());
                            }
                        }
                    }
                }
                catch { }
            }
        }
        public void Add(string filePath)
        {
            lock (_lock)
            {
                try
                {
                    // Example: with [A, B, C], Add(B) gives [B, A, C], and Add(D) gives [D, A, B,
                    // C].
                    var duplKey = FilePaths.Where(x => x == filePath).FirstOrDefault();
                    if (duplKey != null)
                    {
                        int findIndex = FilePaths.IndexOf(duplKey);
                        FilePaths.RemoveAt(findIndex);
                        FilePaths.Insert(0, duplKey);
                    }
                    else
                    {
                        FilePaths.Insert(0, filePath);// 새 경로는 맨 앞에 추가
                    }

                    // Only one entry is dropped per call, the last one, which keeps the list at
                    // twenty when it held twenty before the insert.
                    if (FilePaths?.Count > 20) FilePaths.Remove(FilePaths.LastOrDefault());

                    var jArray = new JArray();
                    foreach (string filepath in FilePaths)
                    {
                        jArray.Add(filepath);
                    }

                    string str = jArray.ToString();

                    File.WriteAllText(path, str);
                }
                catch { }
            }
        }
    }
}
