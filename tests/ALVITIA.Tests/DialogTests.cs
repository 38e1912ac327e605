/*
 * Tests the static Dialogs openers and ServerExtensions.UserSelectServer against a
 * TestDialogService that a new Wrapper supplies. An opener returns at once and hands its
 * parameters to the dialog service on another thread, so the tests poll the service's queue with
 * SpinWait under a five-second limit. The service records each parameters object with its thread
 * id. It can be made to throw, and it answers action sheets from scripted answers, which drives
 * the repeated asking in UserSelectServer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ALVITIA.Standard;
using ALVITIA.Standard.Services;
using Xunit;

namespace ALVITIA.Tests
{
    /// <summary>
    /// The caller's dialog service: records each parameters object with the thread it came on,
    /// throws when told to, and answers action sheets from a queue of scripted answers.
    /// </summary>
    public sealed class TestDialogService : BaseDialogService
    {
        /// <summary>
        /// Concurrent queues, because the service is called on worker threads while the test thread
        /// reads them.
        /// </summary>
        public readonly ConcurrentQueue<(DialogParameters p, int thread)> Received = new();
        /// <summary>
        /// One answer is taken per action sheet; with none left, the sheet gets no result.
        /// </summary>
        public readonly ConcurrentQueue<string> Answers = new();
        /// <summary>
        /// Volatile so that a worker thread sees a value set on the test thread.
        /// </summary>
        public volatile bool Throw;

        void R(DialogParameters p)
        {
            // Recorded before throwing, so a failing call still shows in Received.
            Received.Enqueue((p, Environment.CurrentManagedThreadId));
            if (Throw) throw new InvalidOperationException("dialog failed");
        }

        public override void OpenActionSheet(ActionSheetParameters p)
        {
            R(p);
            // The result is delivered inside the call itself.
            if (Answers.TryDequeue(out var a)) p.HandleResult(a);
        }
        public override void OpenButtonDialog(ButtonDialogParameters p) => R(p);
        public override void OpenSelectDialog(SelectDialogParameters p) => R(p);
        public override void OpenConfirmDialog(ConfirmDialogParameters p) => R(p);
        public override void OpenToastDialog(ToastDialogParameters p) => R(p);
        public override void OpenMessageBox(MessageBoxParameters p) => R(p);
        public override void OpenReadFileDialog(ReadFileDialogParameters p) => R(p);
        public override void OpenWriteFileDialog(WriteFileDialogParameters p) => R(p);
    }

    public sealed class DialogTests : TestBase
    {
        sealed class Handle : IBaseWindowHandle { public Wrapper Wrapper { get; init; } }

        readonly Wrapper W;
        readonly Handle H;
        readonly TestDialogService D;

        public DialogTests()
        {
            W = NewWrapper();
            H = new Handle { Wrapper = W };
            // The wrapper's dialog service; the first test checks that it is also what
            // Get<BaseDialogService> returns.
            D = W.Get<TestDialogService>();
        }

        /// <summary>
        /// Notes the count, runs the opener, waits up to five seconds for one more entry and
        /// returns the newest. This relies on nothing else reaching the service meanwhile.
        /// </summary>
        MessageBoxParameters Box(Action open)
        {
            var n = D.Received.Count;
            open();
            Assert.True(SpinWait.SpinUntil(() => D.Received.Count > n, 5000));
            return (MessageBoxParameters)D.Received.Last().p;
        }

        [Fact]
        public void Openers_HandTheirParametersToTheDialogService_OnAWorkerThread()
        {
            Assert.Same(D, W.Get<BaseDialogService>());
            // The toast has no window handle and is still delivered.
            var all = new DialogParameters[]
            {
                new ActionSheetParameters(H), new ButtonDialogParameters(H), new SelectDialogParameters(H), new ConfirmDialogParameters(H),
                new ToastDialogParameters(null), new MessageBoxParameters(H), new ReadFileDialogParameters(H), new WriteFileDialogParameters(H),
            };
            Dialogs.OpenActionSheet((ActionSheetParameters)all[0]);
            Dialogs.OpenButtonDialog((ButtonDialogParameters)all[1]);
            Dialogs.OpenSelectDialog((SelectDialogParameters)all[2]);
            Dialogs.OpenConfirmDialog((ConfirmDialogParameters)all[3]);
            Dialogs.OpenToastDialog((ToastDialogParameters)all[4]);
            Dialogs.OpenMessageBox((MessageBoxParameters)all[5]);
            Dialogs.OpenReadFileDialog((ReadFileDialogParameters)all[6]);
            Dialogs.OpenWriteFileDialog((WriteFileDialogParameters)all[7]);
            Assert.True(SpinWait.SpinUntil(() => D.Received.Count == all.Length, 5000));
            // Compared as sets, so the order in which the worker threads deliver is not checked.
            Assert.Equal(all.ToHashSet(), D.Received.Select(r => r.p).ToHashSet());
            // No entry may carry the test thread's id.
            Assert.DoesNotContain(D.Received, r => r.thread == Environment.CurrentManagedThreadId);
        }

        [Fact]
        public void MessageBoxForms_TranslateTitleAndMessage()
        {
            var ex = new InvalidOperationException("boom");
            // The tests' translation turns #title into TITLE, and the handle is passed through
            // unchanged.
            var b = Box(() => Dialogs.OpenMessageBox(H, "#title", "#msg"));
            Assert.Equal(("TITLE", "MSG"), (b.Title, b.Message));
            Assert.Same(H, b.WindowHandle);
            // Given only a message, the title is ERROR.
            b = Box(() => Dialogs.OpenMessageBox(H, "#msg"));
            Assert.Equal(("ERROR", "MSG"), (b.Title, b.Message));
            // An exception alone becomes the message as ex.ToString().
            b = Box(() => Dialogs.OpenMessageBox(H, ex));
            Assert.Equal(("ERROR", ex.ToString()), (b.Title, b.Message));
            // Text plus exception gives the translated text, a blank line, then the exception; a
            // null handle is accepted.
            b = Box(() => Dialogs.OpenMessageBox(null, ex, "#msg"));
            Assert.Equal(("ERROR", "MSG\n\n" + ex), (b.Title, b.Message));
        }

        [Fact]
        public void WithNoWrapperAlive_OnlyAFatalLineIsLogged()
        {
            // With every wrapper shut down, no dialog service can be reached.
            foreach (var w in Wrappers.Instances) w.Shutdown();
            Assert.Empty(Wrappers.Instances);
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                Dialogs.OpenMessageBox(null, "#msg");
                Dialogs.OpenActionSheet(new ActionSheetParameters(null));
            }
            finally { Console.SetOut(old); }
            // Picks console lines of the form [Level] text: exactly one per opener call, both
            // Fatal and reporting that no wrapper was found.
            var heads = Regex.Matches(sw.ToString(), @"^\[\w+\] .*$", RegexOptions.Multiline).Select(m => m.Value).ToArray();
            Assert.Equal(2, heads.Length);
            Assert.All(heads, h => Assert.StartsWith("[Fatal] no wrapper found", h));
            // Gives any stray worker time to reach D before checking that none did.
            Thread.Sleep(100);
            Assert.Empty(D.Received);
        }

        [Fact]
        public void ThrowingDialogService_IsLoggedThroughTasksForget()
        {
            D.Throw = true;
            Dialogs.OpenConfirmDialog(new ConfirmDialogParameters(H));
            // The exception from the service ends up as a Fatal message in W's log that contains
            // its text.
            Assert.True(SpinWait.SpinUntil(() => W.PeekLogMessages().Any(m => m.Level == "Fatal" && m.Text.Contains("dialog failed")), 5000));
        }

        [Fact]
        public void UserSelectServer_AsksAgainUntilATenantIsChosen()
        {
            App.StaticServers = ImmutableArray.Create(ServerTests.S(1), ServerTests.S(2, tenant: "acme", project: "plant"));
            // Cancel and an answer that matches no button both lead to a new sheet; the third
            // answer picks the tenant of server 2.
            foreach (var a in new[] { "Cancel", "nobody", "Acme PLANT" }) D.Answers.Enqueue(a);
            Server chosen = null;
            ServerExtensions.UserSelectServer(H, s => chosen = s);
            // Volatile.Read, because chosen is set on another thread.
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref chosen) != null, 5000));
            Assert.Equal(2, (int)chosen.ServerId);
            // The pause lets any further sheet arrive before the count is checked; three answers
            // must give exactly three sheets.
            Thread.Sleep(100);
            Assert.Equal(3, D.Received.Count);
            var sheet = (ActionSheetParameters)D.Received.First().p;
            Assert.Equal("Please choose a tenant", sheet.Title);
            Assert.Equal("Cancel", sheet.ButtonCancel);
            // The sheet lists one button per server, in the order of StaticServers.
            Assert.Equal(new[] { "XYZ SITE", "Acme PLANT" }, sheet.Buttons);
        }
    }
}
