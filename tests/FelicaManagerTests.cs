/*
 * Drives the FeliCa reader manager through VirtualCardReader. The constructor routes every reader
 * event into one blocking queue. Each test then switches the virtual service, reader and card on
 * or off and takes events off the queue in the order the monitoring loop is expected to raise
 * them. Next waits up to five seconds for an event, while NoEventFor checks that nothing arrives
 * during a given number of monitoring passes. Dispose stops monitoring so that no loop outlives
 * its test.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using DravoNor.FB.ApeosPlus.CardsR.Felica;
using Xunit;

namespace DravoNor.FB.ApeosPlus.CardsR.Tests
{
    public class FelicaManagerTests : IDisposable
    {
        private static readonly byte[] Idm = { 0x01, 0x2E, 0x4C, 0xD6, 0x8A, 0x0B, 0xFF, 0x10 };
        /// <summary>
        /// Events can be raised off the test thread, so they go into a thread-safe queue that keeps
        /// their arrival order together with their args.
        /// </summary>
        private readonly BlockingCollection<(string Name, FelicaEventArgs Args)> _events = new BlockingCollection<(string, FelicaEventArgs)>();
        /// <summary>
        /// NoEventFor treats MonitoringTerm as milliseconds per pass, so with 20 five passes wait
        /// 100 ms.
        /// </summary>
        private readonly VirtualCardReader _reader = new VirtualCardReader { MonitoringTerm = 20 };

        public FelicaManagerTests()
        {
            // Subscribed as MainWindow.SetUpFelicaManager does.
            _reader.ServiceOpenSucceeded += (s, e) => _events.Add(("ServiceOpenSucceeded", null));
            _reader.ServiceOpenFailed += (s, e) => _events.Add(("ServiceOpenFailed", null));
            _reader.ServiceClosed += (s, e) => _events.Add(("ServiceClosed", null));
            _reader.ReaderDetected += (s, e) => _events.Add(("ReaderDetected", null));
            _reader.ReaderNotFound += (s, e) => _events.Add(("ReaderNotFound", null));
            _reader.StatusChanged += (s, e) => _events.Add(("StatusChanged", e));
            _reader.CardReadFailed += (s, e) => _events.Add(("CardReadFailed", null));
        }

        public void Dispose()
        {
            _reader.StopMonitoring();
        }

        private (string Name, FelicaEventArgs Args) Next()
        {
            Assert.True(_events.TryTake(out var e, TimeSpan.FromSeconds(5)), "no event came");
            return e;
        }

        private void NoEventFor(int passes)
        {
            // Waits passes × MonitoringTerm milliseconds, e.g. 5 × 20 = 100, and fails naming any
            // event that turns up in that time.
            Assert.False(_events.TryTake(out var e, passes * _reader.MonitoringTerm), $"unexpected {e.Name}");
        }

        /// <summary>
        /// The service must be up and a reader plugged in before StartMonitoring; then the
        /// service-open and reader-detected events arrive in that order, and a card can be read.
        /// </summary>
        private void StartWithReader()
        {
            _reader.ServiceUp = true;
            _reader.PlugReader("Virtual FeliCa Reader 0", "SN-4711");
            _reader.StartMonitoring();
            Assert.Equal("ServiceOpenSucceeded", Next().Name);
            Assert.Equal("ReaderDetected", Next().Name);
        }

        [Fact]
        public void CardTouchGivesItsIdmAndRemovalGivesNoCardInfo()
        {
            StartWithReader();
            _reader.Card = Idm;
            var touched = Next();
            Assert.Equal("StatusChanged", touched.Name);
            // CardId is the string the reader reports for Idm, and ReaderSerialNumber is the
            // serial passed to PlugReader.
            Assert.Equal("012E4CD68A0BFF10", touched.Args.CardInfo.CardId);
            Assert.Equal("SN-4711", touched.Args.CardInfo.ReaderSerialNumber);

            _reader.Card = null;
            var removed = Next();
            Assert.Equal("StatusChanged", removed.Name);
            // Taking the card away is reported as another StatusChanged, this time with CardInfo
            // null.
            Assert.Null(removed.Args.CardInfo);
        }

        [Fact]
        public void FailedReadGivesCardReadFailedAndNoStatusChanged()
        {
            StartWithReader();
            _reader.ReadFails = true;
            _reader.Card = Idm;
            Assert.Equal("CardReadFailed", Next().Name);
            // A failed read must not be followed by any event, StatusChanged included, during the
            // next five passes.
            NoEventFor(5);
        }

        [Fact]
        public void ServiceAndReaderAreWaitedFor()
        {
            _reader.StartMonitoring();
            // With the service down, ServiceOpenFailed comes once; the following passes stay
            // silent until ServiceUp turns true.
            Assert.Equal("ServiceOpenFailed", Next().Name);
            NoEventFor(5);

            _reader.ServiceUp = true;
            Assert.Equal("ServiceOpenSucceeded", Next().Name);
            // With the service open but no reader plugged in, ReaderNotFound is reported once, and
            // again nothing follows while the test waits.
            Assert.Equal("ReaderNotFound", Next().Name);
            NoEventFor(5);

            _reader.PlugReader("Virtual FeliCa Reader 0", "SN-4711");
            Assert.Equal("ReaderDetected", Next().Name);
            _reader.Card = Idm;
            Assert.Equal("012E4CD68A0BFF10", Next().Args.CardInfo.CardId);
        }

        [Fact]
        public void NoCardEventAfterStopMonitoring()
        {
            StartWithReader();
            _reader.StopMonitoring();
            _reader.Card = Idm;
            // After StopMonitoring only ServiceClosed arrives, and the card set afterwards is
            // never reported.
            Assert.Equal("ServiceClosed", Next().Name);
            NoEventFor(5);
        }

        [Fact]
        public void DisposeEndsMonitoring()
        {
            StartWithReader();
            // Dispose must close the service the same way StopMonitoring does.
            _reader.Dispose();
            _reader.Card = Idm;
            Assert.Equal("ServiceClosed", Next().Name);
            NoEventFor(5);
        }

        [Fact]
        public void PromptRestartWaitsForTheStoppedLoop()
        {
            // The program's interval, and idle pool threads as in the program, so that the new loop
            // can start while the old one still waits.
            _reader.MonitoringTerm = 500;
            ThreadPool.SetMinThreads(16, 16);
            StartWithReader();
            // Stop and start back to back: ServiceClosed must come before ServiceOpenSucceeded, so
            // the new loop opens the service only after the old one has closed it, and a card is
            // still read afterwards.
            _reader.StopMonitoring();
            _reader.StartMonitoring();
            Assert.Equal("ServiceClosed", Next().Name);
            Assert.Equal("ServiceOpenSucceeded", Next().Name);
            _reader.Card = Idm;
            Assert.Equal("012E4CD68A0BFF10", Next().Args.CardInfo.CardId);
        }
    }
}
