/*
 * Queues slide upload errors in a sorted set, saves them as XML in the temp folder between
 * sessions, and reports them through Track whenever the internet is reachable. The constructor
 * reloads any saved errors and then starts a repeating five-second timer whose handler drains the
 * set in order. LogSlideUploadError adds entries under the same lock, so the timer thread and
 * callers never touch the set at the same time. SaveLog writes the set back to disk and then shuts
 * the timer down, so it is meant to be the last call. Each exception is stored as a
 * BinaryFormatter byte array inside the XML, and reading it back goes through a binder that limits
 * which types may appear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Serialization;
using Alsazo.AlroLin.Presenter.Services;
using Alsazo.AlroLin.Shared.Services;

namespace Alsazo.AlroLin.PowerPoint.Utils
{
    public class Logger : ILogger
    {
        private const int Jobinterval = 5000; //5 seconds
        private static Logger _logger;       
        /// <summary>
        /// Ordered by SlideUploadError.CompareTo, so an error with the same publication code, slide
        /// id and slide index as one already queued is not added again; LoadLog replaces this
        /// instance.
        /// </summary>
        private SortedSet<SlideUploadError> _errors = new SortedSet<SlideUploadError>();
        /// <summary>
        /// Guards _errors, because the timer thread runs SendLog while callers may be in
        /// LogSlideUploadError or WriteLogFile.
        /// </summary>
        private readonly object _locker = new object();
        private Timer _logSendTimer;

        private readonly INetworkReachability _networkReachability;

        public Logger(INetworkReachability networkReachability)
        {
            _networkReachability = networkReachability;
            // Loading runs before the timer starts, so the first tick already sees errors saved by
            // an earlier session.
            LoadLog();
            StartJob();        
        }

        private void StartJob()
        {
            // The timer is created only once; with AutoReset, Elapsed fires every Jobinterval
            // milliseconds on a thread-pool thread until WriteLogFile stops it.
            if (_logSendTimer == null)
            {
                _logSendTimer = new Timer(Jobinterval);
                _logSendTimer.Elapsed += SendLog;
                _logSendTimer.AutoReset = true;
                _logSendTimer.Enabled = true;
            }
        }

        private void SendLog(Object source, ElapsedEventArgs e)
        {
            // When offline the tick does nothing, and the errors wait for a later tick.
            if (!_networkReachability.IsInternetReachable) return;

            lock (_locker)
            while (_errors != null && _errors.Any())
            {
                // The smallest entry is reported first, so the order follows CompareTo:
                // publication code, then slide id, then slide index.
                var error = _errors.Min;

                try
                {
                    Track.ReportUpload(error.WrappedException.GetException(), error.PublicationCode, error.SlideId,
                        error.SlideIndex);
                    // The entry is removed only after the report call returns, so an error that
                    // fails to report stays queued.
                    _errors.Remove(error);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Couldn't report error {0}", error);
                    // Stops at the first failure and leaves that entry and every later one for the
                    // next tick, instead of retrying the same error in a tight loop.
                    break;
                }
            }
        }

        public void LogSlideUploadError(Exception ex, string publicationCode, string slideId, int slideIndex)
        {
            // The exception is serialized at once into a WrappedException; if the set already
            // holds an equal entry, Add ignores the new one.
            lock (_locker) _errors.Add(new SlideUploadError(new WrappedException(ex), publicationCode, slideId, slideIndex));
        }

        /// <summary>
        /// Runs the blocking file write on a thread-pool thread; once it succeeds, no more
        /// automatic reports are sent because WriteLogFile disposes the timer.
        /// </summary>
        public async Task SaveLog()
        {
            //First save to disk
            await Task.Run(WriteLogFile);
        }


        private void LoadLog()
        {
            string tempFolder = Path.GetTempPath();
            string filePath = Path.Combine(tempFolder, logFileName);

            //If the file doesnt exist create it empty.
            if (!File.Exists(filePath))
            {
                // Dispose releases the handle that File.Create returns, so the later write can
                // open the same file.
                File.Create(filePath).Dispose();
                _errors = new SortedSet<SlideUploadError>();
                return;
            }

            //Read the file
            try
            {
                // An empty file or malformed XML makes Deserialize throw; the catch then leaves
                // _errors as the empty set it was initialized with.
                string xml = File.ReadAllText(filePath);

                using (var reader = new StringReader(xml))
                {
                    var serializer = new XmlSerializer(typeof(List<SlideUploadError>));

                    var deserializedLogs = (List<SlideUploadError>)serializer.Deserialize(reader);

                    // Building a SortedSet from the list drops entries that compare equal.
                    _errors = new SortedSet<SlideUploadError>(deserializedLogs);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }
    

        private string logFileName = "UploadErrorLog.xml";

        private void WriteLogFile()
        {
            var serializer = new XmlSerializer(typeof(List<SlideUploadError>));

            try
            {
                using (var writer = new StringWriter())
                {
                    // Serializing a list snapshot happens under the lock, but the file write runs
                    // outside it, so errors logged after this point are not in the file.
                    lock (_locker) serializer.Serialize(writer, _errors.ToList());
                    string text = writer.ToString();

                    string tempFolder = Path.GetTempPath();
                    string filePath = Path.Combine(tempFolder, logFileName);

                    // Passing false overwrites the file, so it holds only the current set instead
                    // of appending to old content.
                    using (StreamWriter outputFile = new StreamWriter(filePath, false))
                    {
                        outputFile.Write(text);
                    }    
                }

                // The timer is torn down only after a successful write; if any step above throws,
                // the empty catch swallows it and the timer keeps running.
                _logSendTimer.Stop();
                _logSendTimer.Elapsed -= SendLog;
                _logSendTimer.Close();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Public setters and the parameterless constructor let XmlSerializer read and write this
        /// type.
        /// </summary>
        public class SlideUploadError : IComparable
        {
            public WrappedException WrappedException { get; set; }
            public string PublicationCode { get; set; }

            public string SlideId { get; set; }
            public int SlideIndex { get; set; }

            public SlideUploadError(WrappedException ex, string publicationCode, string slideId, int slideIndex)
            {
                WrappedException = ex;
                PublicationCode = publicationCode;
                SlideId = slideId;
                SlideIndex = slideIndex;
            }

            public SlideUploadError() { }

            public override string ToString()
            {
                return
                    $"SlideUploadError Publication Code {PublicationCode}, Slide ID {SlideId}, Slide Index {SlideIndex}, WrappedException StackTrace: {WrappedException.GetException().StackTrace}";
            }

            /// <summary>
            /// Orders by PublicationCode, then SlideId, both compared ordinally, then by
            /// SlideIndex; it returns 0 only when all three match. Example: with equal codes and
            /// slide ids "s2" and "s10", ordinal comparison sees '2' after '1' and returns a
            /// positive value, so "s10" sorts first. Any object that is not a SlideUploadError
            /// compares as smaller. PublicationCode and SlideId must be non-null, since Equals is
            /// called on them.
            /// </summary>
            public int CompareTo(Object obj)
            {
                if (obj == null) return 1;

                if (obj.GetType() != typeof(SlideUploadError)) return 1;

                var b = obj as SlideUploadError;

                if (PublicationCode.Equals(b.PublicationCode) 
                    && SlideId.Equals(b.SlideId) 
                    && SlideIndex.Equals(b.SlideIndex)) return 0;

                if (!PublicationCode.Equals(b.PublicationCode))
                {
                    return String.Compare(PublicationCode, b.PublicationCode, StringComparison.Ordinal);
                }
                else if (!SlideId.Equals(b.SlideId))
                {
                    return String.Compare(SlideId, b.SlideId, StringComparison.Ordinal);
                }
                else
                {
                    return SlideIndex - b.SlideIndex;
                }              
            }
        }


        public class WrappedException
        {
            /// <summary>
            /// A public byte array, so XmlSerializer writes the serialized exception as base64
            /// text.
            /// </summary>
            public byte[] Data;

            public WrappedException() { }

            public WrappedException(Exception e)
            {
                SetException(e);
            }
            
            /// <summary>
            /// Requires Data to have been set by SetException or by XML deserialization; the binder
            /// throws SerializationException if the stream names a type outside the allowed set.
            /// </summary>
            public Exception GetException()
            {
                Exception e;
                var formatter = new BinaryFormatter { Binder = new ExceptionTypeBinder() };
                var memStream = new MemoryStream(Data);
                e = (Exception)formatter.Deserialize(memStream);
                memStream.Close();
                return e;
            }
            
            public void SetException(Exception e)
            {
                var memStream = new MemoryStream();
                var formatter = new BinaryFormatter();
                formatter.Serialize(memStream, e);
                Data = memStream.ToArray();
                memStream.Close();
            }

            private sealed class ExceptionTypeBinder : SerializationBinder
            {
                public override Type BindToType(string assemblyName, string typeName)
                {
                    // Arrays are checked by their element type, so string[] or Exception[] pass
                    // the same test as their elements. Allowed types are Exception subclasses,
                    // primitives, string and the dictionary type that backs Exception.Data;
                    // anything else, or a type that cannot be loaded, throws.
                    var type = Type.GetType(typeName + ", " + assemblyName, false);
                    var elementType = type != null && type.IsArray ? type.GetElementType() : type;

                    if (elementType == null
                        || !(typeof(Exception).IsAssignableFrom(elementType)
                             || elementType.IsPrimitive
                             || elementType == typeof(string)
                             || elementType.FullName == "System.Collections.ListDictionaryInternal"))
                    {
                        throw new SerializationException("Unexpected type in stored exception: " + typeName);
                    }

                    return type;
                }
            }
        }
    }
}
