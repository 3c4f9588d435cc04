using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using PhoneHost;
using SMSBackup.Core;
using SMSBackup.Tests.Core;
using Xunit;

namespace SMSBackup.Tests.App
{
    /// <summary>
    /// The app started on a copy of the sample phone, worked through the phone host as a user
    /// would: each command waits until the app is idle and returns the screen.
    /// </summary>
    sealed class PhoneSession : IDisposable
    {
        public readonly TestPhone Phone = new TestPhone();
        readonly Queue<string> answers = new Queue<string>();
        readonly StringWriter output = new StringWriter();
        public Phone Host;

        public PhoneSession(Action<TestPhone> prepare = null)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string sample = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(sample, "stubs", "phone")))
                sample = Path.GetDirectoryName(sample);
            sample = Path.Combine(sample, "stubs", "phone");
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Phone.Folder, Path.GetRelativePath(sample, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            if (prepare != null)
                prepare(Phone);
            Start();
        }

        /// <summary>Starts the app (again): a new view model, as in a new process.</summary>
        public string Start()
        {
            MainViewModel.Instance = new MainViewModel();
            Host = PhoneHost.Phone.Start(new Answers(answers), output);
            Host.WaitIdle();
            return Host.Screen();
        }

        /// <summary>Types a command, with the answers for the message boxes it asks.</summary>
        public string Do(string command, params string[] answersToGive)
        {
            if (Begin(command, answersToGive) == null)
                return null;
            Host.WaitIdle();
            return Host.Screen();
        }

        /// <summary>Types a command and returns the screen at once, while its work may still run.</summary>
        public string Begin(string command, params string[] answersToGive)
        {
            foreach (string answer in answersToGive)
                answers.Enqueue(answer);
            Assert.Null(Host.Do(command));
            return Host.Running ? Host.Screen() : null;
        }

        /// <summary>What the message boxes printed so far.</summary>
        public string Printed
        {
            get { return output.ToString(); }
        }

        public void Dispose()
        {
            if (Host.Running)
                Host.Quit();
            Phone.Dispose();
        }

        sealed class Answers : TextReader
        {
            readonly Queue<string> queue;

            public Answers(Queue<string> queue)
            {
                this.queue = queue;
            }

            public override string ReadLine()
            {
                return queue.Count > 0 ? queue.Dequeue() : null;
            }
        }
    }
}
