/*
 * Starts the add-in against an Excel application built in the test, then checks the task pane it
 * adds and the workbook its controller follows. Other tests drive TaskPaneController through root,
 * forward and back navigation, and through a new query whose sign-in fails. The WinForms tests run
 * inside UiThread.Run, which hands each body to one long-lived message-pumping thread and installs
 * a context that posts back to it, so awaits in the forms resume there. The refresh-on-open test
 * needs no UI and calls ThisAddIn.SelectRefreshOnOpenQueries directly. TaskPaneController.Instance
 * is static, so each UI test initializes it afresh before use.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Tools.Excel;
using TabWeaver.Properties;
using Xunit;
using Def = TabWeaver.QueryBuilderForm.QueryDefinition;
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver.Tests
{
    public class StartupTests
    {
        [Fact]
        public void Startup_adds_a_hidden_pane_and_a_controller_that_follows_activated_and_opened_workbooks() => UiThread.Run(() =>
        {
            // Turned off so startup does no update check during the test.
            Settings.Default.CheckUpdatesOnStartup = false;
            var app = new Excel.Application();
            var first = app.Workbooks.Add();
            var services = new ServiceContainer();
            services.AddService(typeof(Excel.Application), app);
            // The service container hands the test's Application to the add-in, which
            // Globals.ThisAddIn.Application must then return.
            var addIn = new ThisAddIn(new ApplicationFactory(), services);

            // Initialize and then FinishInitialization run startup in order; OnShutdown in finally
            // undoes it even when an assertion fails.
            addIn.Initialize();
            addIn.FinishInitialization();
            try
            {
                var pane = Assert.Single(addIn.CustomTaskPanes);
                Assert.IsType<TaskPaneHostControl>(pane.Control);
                Assert.False(pane.Visible);
                Assert.True(pane.Width >= 318);
                Assert.Same(pane, TaskPaneController.Instance.Pane);
                Assert.Same(first, TaskPaneController.Instance.Workbook);
                Assert.Same(app, Globals.ThisAddIn.Application);

                // Adding a workbook activates it, and activation alone must move the controller to
                // the new workbook.
                var second = app.Workbooks.Add();
                Assert.Same(second, TaskPaneController.Instance.Workbook);

                // A workbook opened from its file (no queries marked Refresh on open) is handed on too.
                var path = System.IO.Path.GetTempFileName();
                first.SaveAs(path);
                var opened = app.Workbooks.Open(path);
                Assert.Same(opened, TaskPaneController.Instance.Workbook);
                System.IO.File.Delete(path);
            }
            finally
            {
                addIn.OnShutdown();
            }
        });

        [Fact]
        public void Refresh_on_open_chooses_only_the_marked_queries_the_licence_permits()
        {
            var mine = new Def { Id = "1", QueryName = "Mine", RefreshOnOpen = true };
            var unmarked = new Def { Id = "2", QueryName = "Unmarked" };
            var foreignFree = new Def
            {
                Id = "3", QueryName = "Foreign", RefreshOnOpen = true,
                CreatorMachineFingerprint = "another-machine", CreatorLicenseType = "Free"
            };
            var queries = new[] { mine, unmarked, foreignFree };

            // No capabilities known: only what the query itself forbids is skipped.
            var chosen = ThisAddIn.SelectRefreshOnOpenQueries(queries, null, out var skipped);
            Assert.Equal(new[] { mine }, chosen);
            Assert.StartsWith("Foreign: This query was created on another machine", Assert.Single(skipped));

            // A refused licence (what the licence service answers) permits none, and tells each marked one.
            var refused = LicenseManager.GetCapabilities(new LicenseStatus { AllowUsage = false });
            chosen = ThisAddIn.SelectRefreshOnOpenQueries(queries, refused, out skipped);
            Assert.Empty(chosen);
            Assert.Equal(new[] { "Mine", "Foreign" }, skipped.Select(s => s.Split(':')[0]));
        }

        [Fact]
        public void Task_pane_shows_root_goes_forward_and_back_and_hides_after_the_last_page() => UiThread.Run(() =>
        {
            using (var window = new Form())
            {
                var host = new TaskPaneHostControl();
                window.Controls.Add(host);
                window.Show();
                var pane = new ApplicationFactory().CreateCustomTaskPaneCollection().Add(host, "TabWeaver");
                TaskPaneController.Initialize(pane, host, null);
                var controller = TaskPaneController.Instance;
                // The header is the host's top-docked panel; its only button is Back and its only
                // label is the title.
                var header = host.Controls.OfType<Panel>().Single(p => p.Dock == DockStyle.Top);
                var back = Descendants(header).OfType<Button>().Single();
                var title = Descendants(header).OfType<Label>().Single();
                var root = new Form { Text = "Root" };
                var page = new Page();

                controller.ShowRoot(root);
                Assert.True(pane.Visible);
                Assert.Equal("Root", title.Text);
                Assert.False(back.Visible);

                // Navigating pushes the page: the title comes from PaneTitle, Back shows because
                // ShowBackButton is true, and OnNavigatedTo runs exactly once.
                controller.NavigateTo(page);
                Assert.Equal("Second page", title.Text);
                Assert.True(back.Visible);
                Assert.Equal(1, page.NavigatedTo);

                // Going back disposes the page being left and restores the root's title, with Back
                // hidden on the root.
                back.PerformClick();
                Assert.True(page.IsDisposed);
                Assert.Equal("Root", title.Text);
                Assert.False(back.Visible);

                // Going back from the root disposes it, empties the host and hides the pane.
                controller.NavigateBack();
                Assert.True(root.IsDisposed);
                Assert.False(host.HasView);
                Assert.False(pane.Visible);
            }
        });

        [Fact]
        public void A_new_query_whose_sign_in_fails_at_once_in_a_pane_shown_before_opens_Set_Credentials() => UiThread.Run(() =>
        {
            CredentialStore.SetSecret("tabweaver.tableau.authmethod", "PAT");
            CredentialStore.DeletePAT();
            // With no saved token and _sessionName cleared, no credentials are left, so the new
            // query's sign-in fails at once.
            typeof(AuthorizationService).GetField("_sessionName", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            // Tall enough that the pages need no scrolling, which can stall Mono's X11 driver here.
            using (var window = new Form { ClientSize = new System.Drawing.Size(400, 720) })
            {
                var host = new TaskPaneHostControl();
                window.Controls.Add(host);
                window.Show();
                var pane = new ApplicationFactory().CreateCustomTaskPaneCollection().Add(host, "TabWeaver");
                TaskPaneController.Initialize(pane, host, null);
                var title = Descendants(host).OfType<Label>().Single();
                var content = host.Controls.OfType<Panel>().Single(p => p.Dock == DockStyle.Fill);

                // Showing a first root makes the pane already shown when the new query starts, the
                // case this test is about.
                TaskPaneController.Instance.ShowRoot(new Form());
                // What the ribbon's Table button does once the update and licence checks pass.
                TaskPaneController.Instance.ShowRoot(() => new AuthorizationForm(null, null, QueryType.Table));
                // The form's sign-in resumes through posts to this thread, so messages are pumped
                // until the title changes or ten seconds pass.
                var waited = System.Diagnostics.Stopwatch.StartNew();
                while (title.Text != "Set Credentials" && waited.Elapsed < TimeSpan.FromSeconds(10))
                {
                    Application.DoEvents();
                }

                Assert.Equal("Set Credentials", title.Text);
                // The Set Credentials page replaces the authorization form as the only control in
                // the content panel.
                Assert.IsType<SetCredentialsForm>(Assert.Single(content.Controls.Cast<Control>()));
                host.Clear();
            }
        });

        /// <summary>
        /// Yields every control below parent, depth first, each control before its own children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>
        /// A minimal page that counts its OnNavigatedTo calls, so a test can check that navigation
        /// calls it once.
        /// </summary>
        private sealed class Page : Form, ITaskPanePage
        {
            public int NavigatedTo { get; private set; }
            public string PaneTitle => "Second page";
            public bool ShowBackButton => true;
            public void OnNavigatedTo() => NavigatedTo++;
            public void OnNavigatedFrom() { }
        }
    }

    /// <summary>
    /// A long-lived thread pumping messages, on which these tests create WinForms controls: under
    /// Mono, controls made on a test thread that pumps none stall the other tests' WinForms threads.
    /// The body is sent through a control of the thread, since Mono's WindowsFormsSynchronizationContext
    /// posts to whichever thread made the first one.
    /// </summary>
    internal static class UiThread
    {
        /// <summary>
        /// Created on first use: a background STA thread makes a control, whose handle ties
        /// BeginInvoke to that thread, signals ready and then pumps messages with Application.Run
        /// for the rest of the run.
        /// </summary>
        internal static readonly Lazy<Control> Marshal = new Lazy<Control>(() =>
        {
            Control marshal = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                marshal = new Control();
                marshal.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Blocks until the thread has created the control, so the caller never gets a null or
            // handle-less control.
            ready.Wait();
            return marshal;
        });

        internal static void Run(Action body)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            // BeginInvoke queues the body on the UI thread, and the test thread blocks until done
            // is set; an exception caught there is rethrown here wrapped, so xUnit reports it as
            // the test's failure.
            Marshal.Value.BeginInvoke(new Action(() =>
            {
                // Awaits in the body resume on this thread, whichever thread made Mono's first context.
                WindowsFormsSynchronizationContext.AutoInstall = false;
                // Every continuation the body posts goes back through the same control, so its
                // awaits resume on the UI thread.
                SynchronizationContext.SetSynchronizationContext(new Context());
                try { body(); }
                catch (Exception ex) { error = ex; }
                finally
                {
                    WindowsFormsSynchronizationContext.AutoInstall = true;
                    done.Set();
                }
            }));
            // A body still running after 60 seconds fails the test instead of hanging the run.
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "The UI thread did not finish (a message box may be open).");
            if (error != null) throw new Exception(error.Message, error);
        }

        /// <summary>
        /// Only Post is overridden, routing asynchronous continuations to the marshal control's
        /// thread; Send keeps the base behaviour.
        /// </summary>
        private sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Marshal.Value.BeginInvoke(d, state);
        }
    }
}
