using System;
using Rapid;
using UnityEngine;
using System.Net.Sockets;
using System.IO;
using System.Text;
using Rapid.Unity.Localization;
using System.Text.RegularExpressions;
using Rapid.Unity;
using Rapid.Unity.Behaviours;

/// <summary>
/// Handles the http download operations from the server.
/// </summary>
public class FileStreamer : MonoExtended
{
    /// <summary>
    /// Global instance.
    /// </summary>
    public static FileStreamer Instance = null;
    public float MaxTimeout = 60f;

    /*
     * Variables
     */
    /// <summary>
    /// The total length of download content (can be yet unknown).
    /// </summary>
    uint _contentLength = 0;

    /// <summary>
    /// Total amount of data downloaded.
    /// </summary>
    int _bufferPosition = 0;

    /// <summary>
    /// Last read operation size.
    /// </summary>
    int _read = 0;

    string _tempPath;
    string _targetLocalPath;

    NetworkStream _networkStream;
    FileStream _fileStream;
    Socket _client;
    byte[] _buffer = null;

    float _progress = 0f;

    bool _success = false;

    /// <summary>
    /// Gets the progress of the download process, 1 meaning complete.
    /// </summary>
    /// <value>The progress.</value>
    public float Progress
    {
        get {
            return _progress;
        }
    }

    /// <summary>
    /// Gets a value indicating whether a download has been completed at least once.
    /// </summary>
    /// <value><c>true</c> if this instance download completed; otherwise, <c>false</c>.</value>
    public bool DownloadCompleted
    {
        get {
            return _success;
        }
    }

    /// <summary>
    /// Cache singleton instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        enabled = false;
    }

    /// <summary>
    /// Starts the download.
    /// </summary>
    /// <returns><c>true</c>, if the download could be commenced, <c>false</c> otherwise.</returns>
    /// <param name="server">Server host name</param>
    /// <param name="serverPath">Server file path (/files/movie.mp4)</param>
    /// <param name="localTargetPath">Local target path.</param>
    /// <param name="error">Error.</param>
    /// <param name="port">Port of http request.</param>
    /// <param name="protocol">File fetch protocol, default is HTTP/1.1.</param>
    /// <param name="fileSize">The file size, -1 if unknown.</param>
    public bool StartDownload(string server, string serverPath, string localTargetPath, out string error, out int fileSize, int port = 80, string protocol = "HTTP/1.1")
    {
        // Blocking setup on the calling thread. Returns false with a localised error at the first
        // failing step.
        error = string.Empty;
        fileSize = -1;
        _success = false;

        // The temp file lives in the cache folder and is moved to persistent data only after a
        // complete download.
        string localTarget = "/" + localTargetPath;
		_tempPath = Application.temporaryCachePath + localTarget;
		_targetLocalPath = Application.persistentDataPath + localTarget;

        // The client request
        string request = "GET " + serverPath.Replace(" ", "%20") + " " + protocol + "\r\nHost: " + server + "\r\nUser-Agent: undefined\r\nConnection: close\r\n\r\n";

        if (Debug.isDebugBuild)
            Debug.Log(request);

        try
        {
            _client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            // ReceiveTimeout is in milliseconds, so the 60 second default becomes 60000.
            _client.ReceiveTimeout = (int)(MaxTimeout * 1000f);
            if (Application.isEditor)
            {
                Debug.Log("buffer size " + _client.ReceiveBufferSize + "\ntimeout " + _client.ReceiveTimeout + "\ntimetolive " + _client.Ttl);
            }
        }
        catch
        {
            error = LanguageDatabase.GetText("NoNetwork");
            return false;
        }


        try
        {
            _client.Connect(server, port);
        }
        catch
        {
            error = LanguageDatabase.GetText("NoServer");
            return false;
        }

        try
        {
            _networkStream = new NetworkStream(_client);
        }
        catch
        {
            error = LanguageDatabase.GetText("NoServer");
            return false;
        }

        Byte[] httpData = Encoding.Default.GetBytes(request);

        try
        {
            _networkStream.Write(httpData, 0, httpData.Length);
        }
        catch
        {
            error = String.Empty;
            return false;
        }

        BinaryReader reader = new BinaryReader(_networkStream, Encoding.Default);

        // Gather tokens (headers)
        string headerTokens = string.Empty;

        string currentLine;
        float headerDeadline = Time.realtimeSinceStartup + MaxTimeout;
        bool headerTimedOut = false;
        try
        {
            // Reads header lines ending in CRLF up to the empty line; the second ReadChar takes
            // the LF.
            do
            {
                currentLine = string.Empty;

                while (true)
                {
                    char c = reader.ReadChar();

                    if (c == '\r')
                    {
                        break;
                    }

                    currentLine += c;

                    // The deadline is only checked between characters; a blocking read relies on
                    // ReceiveTimeout, whose expiry shows up as an IOException.
                    if (Time.realtimeSinceStartup > headerDeadline)
                    {
                        headerTimedOut = true;
                        break;
                    }
                }

                if (headerTimedOut)
                {
                    break;
                }

                reader.ReadChar();

                headerTokens += currentLine + "\r\n";

            } while (currentLine.Length > 0);
        }
        catch (IOException)
        {
            headerTimedOut = true;
        }

        if (headerTimedOut)
        {
            _networkStream.Close();
            _client.Close();
            error = LanguageDatabase.GetText("NoServer");
            return false;
        }

        if (Debug.isDebugBuild)
            Debug.Log(headerTokens);
        //make a regex match for content length 
        Regex regExp = new Regex(@"(?<=Content\-Length\:\s)\d+", RegexOptions.IgnoreCase);

        Match lengthMatch = regExp.Match(headerTokens);
        // A missing or non-numeric Content-Length is treated as a missing movie; the download
        // needs a known length.
        if (!lengthMatch.Success || !uint.TryParse(lengthMatch.Value, out _contentLength))
        {
            Debug.LogWarning("Failed http request " + request);
            error = LanguageDatabase.GetText("NoMovie");
            return false;
        }
        fileSize = (int)_contentLength;

        // Replies of 10 KB or less are taken as error pages, not movies.
        if (_contentLength <= 10240) // 10 KB, if the request is too small HTTPD probably wants other file.
        {
            Debug.LogWarning("Failed http request " + request);
            error = LanguageDatabase.GetText("NoMovie");
            return false;
        }

        if (File.Exists(_tempPath))
        {
            File.Delete(_tempPath);
        }
        _fileStream = new FileStream(_tempPath, FileMode.Create);

        _buffer = new byte[4096];

        if (Debug.isDebugBuild)
        {
            Debug.Log(_contentLength);
            Debug.Log("Target file is " + (_contentLength / 1024 / 1024) + " megabytes.");
        }

        _progress = 0;
        
		// Keeps the download running while the app is in the background, and stops the screen from
		// sleeping.
		Application.runInBackground = true;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        SetActive(true);
        // Enabling the component starts Update, which reads a chunk of at most 4096 bytes each
        // frame.
        enabled = true;

        return true;
    }

    /// <summary>
    /// Stop an ongoing download.
    /// </summary>
    public void TerminateDownload()
    {
        // Removes the partial temp file. The final file is only written by Update when it
        // completes.
        if (_fileStream != null)
        {
            _fileStream.Flush();
            _fileStream.Close();
            _fileStream = null;
        }

        if (File.Exists(_tempPath))
        {
            File.Delete(_tempPath);
            Debug.Log("Deleting temporary data.");
        }

        Reset();
    }

    private void OnApplicationQuit()
    {
        TerminateDownload();
    }

    private void OnApplicationPause() // Pause.
    {
    }

    float _dataTimer;

    /// <summary>
    /// Checks for new data
    /// </summary>
    private void Update()
    {
        // Start Download
        if (_bufferPosition < _contentLength || _networkStream.DataAvailable)
        {
            // Make sure there's some data in the stream
            if (_networkStream.DataAvailable)
            {
                _read = _networkStream.Read(_buffer, 0, _buffer.Length);

                // Existing content length
                _bufferPosition += _read;

                // Write out
                _fileStream.Write(_buffer, 0, _read);

                // For example, 2,097,152 of 4,194,304 bytes gives 0.5.
                _progress = _bufferPosition / (float)_contentLength;
                _dataTimer = 0f;
            }
            else
            {
                // Counts real time without data, so a stalled download times out after MaxTimeout
                // seconds.
                _dataTimer += RTime.RealDelta;
            }
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log("Downloaded finished " + _bufferPosition + " of " + _contentLength + " bytes.");

            _fileStream.Flush();
            _fileStream.Close();
            _networkStream.Close();
            _client.Close();

            _success = true;

            // Copy file to actual directory.
            if (File.Exists(_targetLocalPath))
            {
                File.Delete(_targetLocalPath);
            }
            // Replaces any earlier copy so the target path only ever holds a complete download.
            File.Move(_tempPath, _targetLocalPath);

            Reset();

            // Done downloading movie.
            enabled = false;
            return;
        }

        if (_dataTimer > MaxTimeout)
        {
            // The message is localised by hand, since this text is not taken from the language
            // database.
            if (LanguageDatabase.CurrentLanguageString == "Swedish")
            {
                PopupDialog.ErrorInstance.Show("Fel under nedladdning", 2.5f);
            }
            else
            {
                PopupDialog.ErrorInstance.Show("Error while downloading", 2.5f);
            }
            TerminateDownload();
            _success = false;
            enabled = false;
        }
    }
    public void Reset()
    {
        _bufferPosition = 0;
        _contentLength = 0;
        _fileStream = null;
        _networkStream = null;
        _client = null;
        _buffer = null;
        _dataTimer = 0f;
        _tempPath = string.Empty;
        _targetLocalPath = string.Empty;
    }
}
