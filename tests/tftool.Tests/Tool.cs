using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace tftool.Tests
{
    /// <summary>
    /// Runs the built tftool.dll as a process, as a user would, on a temporary copy of the sample
    /// collection (the commands end the process with Environment.Exit).
    /// </summary>
    public class Tool
    {
        private static readonly DirectoryInfo bin = new DirectoryInfo(AppContext.BaseDirectory);
        private static readonly string root = bin.Parent.Parent.Parent.Parent.Parent.FullName;

        public readonly string Collection = Path.Combine(Directory.CreateTempSubdirectory("tftool").FullName, "collection.json");

        public Tool()
        {
            File.Copy(Path.Combine(root, "stubs", "TeamFoundation", "collection.json"), Collection);
        }

        public string Server { get { return "/server:" + Collection; } }

        public int ExitCode { get; private set; }

        /// <summary>
        /// Standard output, then standard error.
        /// </summary>
        public string Output { get; private set; }

        public string StandardOutput { get; private set; }

        public string Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(root, "src", "tftool", "bin", bin.Parent.Name, bin.Name, "tftool.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                StandardOutput = process.StandardOutput.ReadToEnd();
                Output = StandardOutput + error.Result;
                process.WaitForExit();
                ExitCode = process.ExitCode;
            }
            return Output;
        }

        /// <summary>
        /// Replaces text in the collection file, as JSON.
        /// </summary>
        public void Edit(string text, string replacement)
        {
            File.WriteAllText(Collection, File.ReadAllText(Collection).Replace(text, replacement));
        }

        /// <summary>
        /// The collection file's list of that name, as the commands left it.
        /// </summary>
        public JsonElement Saved(string list)
        {
            return JsonDocument.Parse(File.ReadAllText(Collection)).RootElement.GetProperty(list);
        }
    }
}
