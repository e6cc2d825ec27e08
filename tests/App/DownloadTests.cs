/*
 * Runs the menu scene against a tiny HTTP server on this machine and checks what a user would see
 * and what lands on disk. The constructor starts a TcpListener on a free loopback port, runs Serve
 * on a background thread, points Program.Server at that port and only then calls Program.Setup.
 * Serve hands each connection to a pool thread running Answer, which looks the path up in _files.
 * Serves must register a movie before the app asks for it. _files and _requests are shared between
 * the server threads and the test thread, so both are used under lock (_files).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Example;
using Rapid.Unity.Localization;
using UnityEngine;
using Xunit;
using ZalteVio;

namespace Game.Tests
{
    /// <summary>
    /// Movie downloads in the menu scene against a movie server on this machine (a TcpListener on a
    /// free loopback port, serving bytes the test makes): the download manager, the download screen,
    /// the yes/no dialogs and the timed messages.
    /// </summary>
    public class DownloadTests : AppTest
    {
        /// <summary>
        /// Read before the constructor body runs, so Dispose can put back the server address the
        /// app had before the test.
        /// </summary>
        readonly string _server = Program.Server;
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Keyed by request path, such as "/movies/Toddler01_English_720P.mp4", the same key Answer
        /// takes from the request line.
        /// </summary>
        readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        /// <summary>
        /// Request lines in the order the server read them; tests compare this list to prove how
        /// many fetches the app made.
        /// </summary>
        readonly List<string> _requests = new List<string>();

        public DownloadTests() : base(true)
        {
            // Port 0 lets the system pick a free port; the chosen port is only known from
            // LocalEndpoint after Start.
            _listener.Start();
            // A background thread, so a listener still blocked in AcceptSocket cannot keep the
            // test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
            Program.Server = "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;
            Program.Setup();
        }

        public override void Dispose()
        {
            // Stopping the listener makes the blocked AcceptSocket throw SocketException, which
            // ends Serve's loop quietly.
            _listener.Stop();
            Program.Server = _server;
            base.Dispose();
        }

        // ---------------- the movie server ----------------

        /// <summary>Answers each GET with the file's bytes, or 404 with a short page.</summary>
        void Serve()
        {
            try
            {
                while (true)
                {
                    Socket client = _listener.AcceptSocket();
                    // Five-second limit on writes, so a client that stops reading makes Write fail
                    // with an IOException (caught in Answer) instead of holding a pool thread.
                    client.SendTimeout = 5000;
                    // client is declared inside the loop, so each queued closure keeps its own
                    // socket.
                    ThreadPool.QueueUserWorkItem(_ => Answer(client));
                }
            }
            catch (SocketException)
            {
            }
        }

        void Answer(Socket client)
        {
            try
            {
                // The stream owns the socket, so leaving the using block closes the connection;
                // with HTTP/1.0 that marks the end of the reply.
                using (var stream = new NetworkStream(client, true))
                {
                    string request = string.Empty;
                    // Reads one byte at a time, each taken as one char, until the blank line after
                    // the headers; a GET has no body to read.
                    while (!request.EndsWith("\r\n\r\n"))
                        request += (char)stream.ReadByte();
                    // The request line, e.g. "GET /movies/Toddler01_English_720P.mp4 HTTP/1.1";
                    // its second space-separated part is the path looked up below.
                    string line = request.Substring(0, request.IndexOf('\r'));
                    byte[] body;
                    lock (_files)
                    {
                        _requests.Add(line);
                        // TryGetValue leaves body null for a path that was never served, which
                        // picks the 404 reply below.
                        _files.TryGetValue(line.Split(' ')[1], out body);
                    }
                    string status = body != null ? "200 OK" : "404 Not Found";
                    body = body ?? Encoding.ASCII.GetBytes("Not found");
                    // For a 20000-byte movie this gives "HTTP/1.0 200 OK", "Content-Length: 20000"
                    // and a blank line; a missing movie gets 404 with the 9 bytes of "Not found".
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Length: " + body.Length + "\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
            catch (IOException)
            {
            }
        }

        byte[] Serves(string id, int size)
        {
            var bytes = new byte[size];
            // Seeded with the size, so equal sizes give equal bytes; the two 150000-byte movies in
            // the progress test have the same content.
            new System.Random(size).NextBytes(bytes);
            lock (_files)
                _files["/movies/" + id + "_English_720P.mp4"] = bytes;
            return bytes;
        }

        // ---------------- helpers ----------------

        static MovieInfo[] Movies
        {
            get { return MovieLinker.Instance.GetComponent<MoviePlayer>().Movies; }
        }

        static GameObject[] Icons
        {
            get { return MovieManagerScreen.Instance.IconList; }
        }

        string MoviePath(string id, string folder = "persistent")
        {
            // Finished downloads are expected under the "persistent" folder of Root; the tests
            // pass "cache" to check that no copy is left there.
            return Path.Combine(Root, folder) + "/" + id + "_English_720P.mp4";
        }

        static bool WaitFor(Func<bool> condition, float seconds = 5f)
        {
            // One Host.Frame per sixtieth of the budget, so the default 5 seconds allows about 300
            // frames; the condition is checked again at the end, so a timeout returns false to the
            // Assert.
            for (float t = 0f; t < seconds && !condition(); t += 1f / 60f)
                Host.Frame();
            return condition();
        }

        static void Tap(string name)
        {
            // A drag of zero distance at the target's screen point stands in for a tap.
            Pointer.Drag(Pointer.Target(new[] { name }, 0, 1), Vector2.zero);
        }

        static void Tap(GameObject target)
        {
            Pointer.Drag(Pointer.ScreenPoint(target), Vector2.zero);
        }

        /// <summary>Btn_Downlaod: the download manager opens.</summary>
        static void OpenManager()
        {
            Tap("Btn_Downlaod");
            // Half a second of frames after the tap, so the manager is open before its icons are
            // read.
            Program.Wait(0.5f);
        }

        static bool Logged(string line)
        {
            return Host.Messages.Contains(line);
        }

        static GameObject Find(string name)
        {
            return GameObject.Find(name);
        }

        /// <summary>The download screen's icons (the ones shown).</summary>
        static DownloadIcon[] ScreenIcons
        {
            // Inactive children of IconRoot are skipped, so the array holds only the current
            // batch's icons, in transform order.
            get { return DownloadScreen.Instance.IconRoot.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<DownloadIcon>()).ToArray(); }
        }

        /// <summary>Which of the menu's download icons are lit.</summary>
        static bool[] Lit
        {
            // One flag per entry of the menu's DownloadIconList, in list order, true where the
            // icon's own activeSelf is set.
            get { return ((MenuReceiver)UnityEngine.Object.FindObjectOfType(typeof(MenuReceiver))).DownloadIconList.Select(i => i.activeSelf).ToArray(); }
        }

        static string Percent
        {
            // Text such as "42%"; callers strip the '%' and parse the number.
            get { return DownloadScreen.Instance.PercentText.text; }
        }

        /// <summary>Runs the action in the next frame, from a script (after the updates), as the app calls it.</summary>
        static void InFrame(Action action)
        {
            ((MenuReceiver)UnityEngine.Object.FindObjectOfType(typeof(MenuReceiver))).StartCoroutine(Later(action));
            // The coroutine stops at its first yield, so the action runs during this Host.Frame
            // and has run by the time InFrame returns.
            Host.Frame();
        }

        static System.Collections.IEnumerator Later(Action action)
        {
            yield return null;
            action();
        }

        static void Restart()
        {
            // Files under Root and the saved PlayerPrefs stay, so the new start sees what the
            // previous one left.
            Host.Reset();
            Program.Setup();
        }

        // ---------------- 1. a download ----------------

        [Fact]
        public void DownloadSavesTheMovieKeepsItsSizeAndSaysSo()
        {
            // A 20000-byte movie; the same array is compared with the file on disk below.
            byte[] movie = Serves("Toddler01", 20000);
            OpenManager();
            Tap(Icons[0]);
            Assert.True(Logged("audio play Queue on Sound_Queue_1"));
            Assert.True(WaitFor(() => Logged("audio play Finished on Sound_Finished_1")));
            // Exactly one request, so the movie was fetched once, with the path the server keys
            // on.
            Assert.Equal(new[] { "GET /movies/Toddler01_English_720P.mp4 HTTP/1.1" }, _requests);
            Assert.Equal(movie, File.ReadAllBytes(MoviePath("Toddler01")));
            Assert.False(File.Exists(MoviePath("Toddler01", "cache")));
            // The saved size under "<id>_size" matches the byte count; the manager test shows that
            // a file whose size differs is removed at start.
            Assert.Equal(20000, PlayerPrefs.GetInt("Toddler01_size"));
            Assert.True(Movies[0].Local);
            Assert.True(WaitFor(() => PopupDialog.Instance.Active));
            Assert.Equal("Movie downloaded: \nAbout Paulie", PopupDialog.Instance.Text.text);
            // The menu's icon plays the local file now.
            Restart();
            Tap("Movie:Toddler01");
            Assert.True(WaitFor(() => Logged("play movie file://" + MoviePath("Toddler01") + " (Full, AspectFit)")));
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void FailedStartsShowTheirMessageAndAQueuedFailureClosesTheScreen()
        {
            Serves("Toddler01", 100000);
            OpenManager();
            Tap(Icons[0]);
            // Icons[1] has no served file, so its request gets the 404 reply.
            Tap(Icons[1]);
            // The second movie is not on the server: its start fails after the first, the screen closes.
            Assert.True(WaitFor(() => !DownloadScreen.Instance.Active));
            Assert.True(File.Exists(MoviePath("Toddler01")));
            Assert.Equal(LanguageDatabase.GetText("NoMovie"), PopupDialog.ErrorInstance.Text.text);
            Assert.False(Movies[1].Downloading);
            Assert.False(MovieLinker.Instance.enabled);

            Program.Wait(3.5f);
            Tap(Icons[1]);
            Assert.True(WaitFor(() => PopupDialog.ErrorInstance.Active));
            // Two Failed sounds: one from the queued failure and one from the later tap.
            Assert.Equal(2, Host.Messages.Count(m => m == "audio play Failed on Sound_Failed_1"));
            // With the listener stopped the connection itself fails, which must show the NoServer
            // text instead of NoMovie.
            _listener.Stop();
            Program.Wait(3.5f);
            Tap(Icons[1]);
            Assert.Equal(LanguageDatabase.GetText("NoServer"), PopupDialog.ErrorInstance.Text.text);
            Assert.True(WaitFor(() => PopupDialog.ErrorInstance.Active));
            Assert.False(DownloadScreen.Instance.Active);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 2. progress ----------------

        [Fact]
        public void ProgressCountsOverTheBatchWithAnIconPerMovie()
        {
            // Two files of 150000 bytes, 300000 in the batch, so the first movie ends at 50% of
            // the total.
            Serves("Toddler01", 150000);
            Serves("Toddler02", 150000);
            OpenManager();
            Tap(Icons[0]);
            Tap(Icons[1]);
            Assert.True(DownloadScreen.Instance.Active);
            DownloadIcon[] icons = ScreenIcons;
            Assert.Equal(new[] { "Toddler01", "Toddler02" }, icons.Select(i => i.Icon.SpriteType.Name));
            // The second icon sits one IconSpacing to the right of the first, which is at 0.
            Assert.Equal(new[] { 0f, DownloadScreen.Instance.IconSpacing }, icons.Select(i => i.transform.localPosition.x));
            // The first two menu icons are lit while their movies are in the batch; the third
            // stays off.
            Assert.Equal(new[] { true, true, false }, Lit);

            var first = new List<int>();
            var second = new List<int>();
            // Each frame's percent is filed by whether the first movie is on disk yet; the cap of
            // 600 samples keeps a stuck download from looping forever.
            while (DownloadScreen.Instance.Active && first.Count + second.Count < 600)
            {
                Host.Frame();
                (File.Exists(MoviePath("Toddler01")) ? second : first).Add(int.Parse(Percent.TrimEnd('%')));
            }
            // Percent is over the whole batch: the first movie alone never goes past 50, and the
            // second carries it from 51 to 100.
            Assert.InRange(first.Max(), 1, 50);
            Assert.InRange(second.Max(), 51, 100);
            Assert.True(File.Exists(MoviePath("Toddler02")));
            // One more frame before the menu icons are checked as all off again.
            Host.Frame();
            Assert.Equal(new[] { false, false, false }, Lit);

            // The next batch, of one, counts from its own start.
            MovieLinker.Instance.Download(Movies[0]);
            Program.Wait(0.1f);
            Assert.InRange(int.Parse(Percent.TrimEnd('%')), 1, 49);
            Assert.Single(ScreenIcons);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 3. the download manager ----------------

        [Fact]
        public void ManagerListsBothGridsDownloadsAndDeletesOnYes()
        {
            Serves("Toddler01", 20000);
            // Toddler01 gets 100 bytes against a saved size of 20000 and must be removed at start;
            // Toddler02's 300 bytes match its size and stay.
            Directory.CreateDirectory(Path.Combine(Root, "persistent"));
            File.WriteAllBytes(MoviePath("Toddler01"), new byte[100]);
            File.WriteAllBytes(MoviePath("Toddler02"), new byte[300]);
            PlayerPrefs.SetInt("Toddler01_size", 20000);
            PlayerPrefs.SetInt("Toddler02_size", 300);
            PlayerPrefs.SetInt("Toddler03", 1);
            Restart();
            // A file of the wrong size is deleted when the menu starts.
            Assert.False(File.Exists(MoviePath("Toddler01")));
            OpenManager();
            MovieManagerScreen manager = MovieManagerScreen.Instance;
            // Anchor2 holds movies on disk and Anchor1 the rest: only Toddler02 is local after the
            // start.
            Assert.Equal(new[] { manager.Anchor1, manager.Anchor2, manager.Anchor1 }, Icons.Select(i => i.transform.parent));
            // One row, icon after icon (120 units wide, 30 apart).
            Assert.Equal(Icons[0].transform.position.y, Icons[2].transform.position.y);
            // Icons[0] and Icons[2] are neighbours in Anchor1: 120 of width plus 30 of gap gives
            // 150, checked to three decimal places.
            Assert.Equal(150f, Icons[2].transform.position.x - Icons[0].transform.position.x, 3);

            Tap(Icons[1]);
            Assert.True(PopupDialogYesNo.Instance.Active);
            Assert.Equal("Delete the movie \"About Fiona\"?", PopupDialogYesNo.Instance.Text.text);
            Tap("no");
            // A second click while the dialog hides only hides it.
            Tap("no");
            Assert.True(WaitFor(() => !PopupDialogYesNo.Instance.Active));
            Assert.True(File.Exists(MoviePath("Toddler02")));
            Tap(Icons[1]);
            // As with "no" above, a second "yes" arrives while the dialog hides; the file must be
            // gone once and nothing must throw.
            Tap("yes");
            PopupDialogYesNo.Instance.OnClickReciver("yes");
            Assert.True(WaitFor(() => !PopupDialogYesNo.Instance.Active));
            Assert.False(File.Exists(MoviePath("Toddler02")));
            Assert.Same(manager.Anchor1, Icons[1].transform.parent);

            Tap(Icons[0]);
            Assert.True(WaitFor(() => Movies[0].Local));
            // Once downloaded, the icon moves to the grid of local movies.
            Assert.Same(manager.Anchor2, Icons[0].transform.parent);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 4. closing and cancelling ----------------

        [Fact]
        public void CloseAsksWhileDownloadingAndCancelEndsTheTransfer()
        {
            // Two million bytes, so the transfer is still running when the close button is tapped
            // 0.2 seconds in.
            Serves("Toddler01", 2000000);
            OpenManager();
            Tap(Icons[0]);
            Program.Wait(0.2f);
            Tap("btn_moviedownloader_close");
            GameObject box = Find("CloseDownloadsBox");
            Assert.Equal(new[] { "Yes", "No" }, new[] { "yes/Text", "no/Text" }.Select(p => box.transform.FindChild(p).GetComponent<TextMesh>().text));
            Tap("no");
            Program.Wait(0.1f);
            Assert.False(box.activeSelf);
            // Answering no leaves the transfer going (FileStreamer enabled) and the manager open.
            Assert.True(FileStreamer.Instance.enabled && MovieManagerScreen.Instance.Active);
            Tap("btn_moviedownloader_close");
            Tap("yes");
            Assert.True(WaitFor(() => !MovieManagerScreen.Instance.Active));
            // Yes empties the queue, stops the streamer, hides the download screen and leaves
            // nothing in the cache folder.
            Assert.Empty(MovieLinker.Instance._downloadQueue);
            Assert.False(FileStreamer.Instance.enabled || DownloadScreen.Instance.Active);
            Assert.False(File.Exists(MoviePath("Toddler01", "cache")));

            // The manager is reopened only once the balloon's button is enabled again.
            Assert.True(WaitFor(() => Find("Info_Balloon").GetComponent<Rapid.Unity.Gui.Button>().enabled));
            OpenManager();
            Tap(Icons[0]);
            Program.Wait(0.2f);
            Tap("btn_CancellDownload");
            Program.Wait(0.2f);
            Assert.Empty(MovieLinker.Instance._downloadQueue);
            Assert.False(FileStreamer.Instance.enabled || DownloadScreen.Instance.Active);
            Assert.False(File.Exists(MoviePath("Toddler01", "cache")));
            Assert.Equal(new[] { false, false, false }, Lit);
            // After the cancel the percent text must still be a whole number from 0 to 100.
            Assert.InRange(int.Parse(Percent.TrimEnd('%')), 0, 100);
            Assert.Empty(Host.Exceptions);
        }

        // ---------------- 5. timed messages ----------------

        [Fact]
        public void TimedMessagesShowInTheirPopupAndHideAfterTheirTime()
        {
            InFrame(() =>
            {
                PopupDialog.ShowPopup("Hello", 1f);
                // The third argument routes the message to ErrorInstance, with its own half-second
                // time.
                PopupDialog.ShowPopup("Oops", 0.5f, true);
            });
            // At 0.8 seconds both messages have been shown and the one-second message is still up;
            // the error one must hide within the next half second.
            Program.Wait(0.8f);
            Assert.Equal("Hello", PopupDialog.Instance.Text.text);
            Assert.Equal("Oops", PopupDialog.ErrorInstance.Text.text);
            Assert.True(PopupDialog.Instance.Active);
            Assert.True(WaitFor(() => !PopupDialog.ErrorInstance.Active, 0.5f));
            Assert.True(WaitFor(() => !PopupDialog.Instance.Active, 1f));
            // Shown again once hidden.
            InFrame(() => PopupDialog.Instance.Show("Again", 0.5f));
            Program.Wait(0.1f);
            Assert.True(PopupDialog.Instance.Active);
            // The background fits the text (5 characters of 4.8 by 9.6) with BoundsExtend on each side.
            Assert.Equal(new Vector2(24f + 120f, 9.6f + 80f), PopupDialog.Instance.GetComponent<Rapid.Sprites.Scale9Quad>().Size2);
            Assert.True(WaitFor(() => !PopupDialog.Instance.Active, 1.5f));
            Assert.Empty(Host.Exceptions);
        }
    }
}
