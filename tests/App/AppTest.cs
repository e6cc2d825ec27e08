using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// An app test: the host in a data folder of its own (saved settings, downloaded movies), taken
    /// away after, and the screen back at 1024x768.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));

        /// <param name="pace">False where the scenes read Time only: frames need not last their real time.</param>
        protected AppTest(bool pace)
        {
            Host.Echo = false;
            Host.Pace = pace;
            Host.Reset();
            Application.StorageRoot = Root;
        }

        public virtual void Dispose()
        {
            Host.Reset();
            Host.Pace = true;
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            PlayerPrefs.Folder = null;
            Screen.width = 1024;
            Screen.height = 768;
        }
    }
}
