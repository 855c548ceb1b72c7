/*
 * Acts as MapPoint and its user for the tests. Construction can reset the trial, then starts a
 * background thread that polls the open forms every 50 ms and answers modal dialogs on their own
 * threads, and then connects the add-in to a new MapPoint application. Tests drive the add-in
 * through Invoke, which finds a registered command by method name and calls it by reflection. The
 * Select and Export helpers build on Invoke; Export first writes its choices into the shared
 * ShapeController.PM. Dispose disconnects, ends the polling loop and resets the trial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Interop.MapPoint;
using PriroMex;

namespace Tests
{
    /// <summary>
    /// Does MapPoint's part for a test: a map, the add-in connected to it on a fresh trial, and
    /// a user who answers each dialog the add-in shows.
    /// </summary>
    class AddIn : IDisposable
    {
        public readonly Interop.MapPoint.Application App = new Interop.MapPoint.Application();
        public readonly Connect Connect = new Connect();
        /// <summary>
        /// Holds the title of every modal dialog seen. A dialog still open at the next poll is
        /// added again. Writes happen on the forms' threads, hence the lock.
        /// </summary>
        public readonly List<string> Dialogs = new List<string>();
        /// <summary>
        /// A test hook: returning true means the test has handled the form itself, so the default
        /// answers below are skipped.
        /// </summary>
        public Func<Form, bool> Answer = delegate { return false; };
        readonly Thread user;
        /// <summary>
        /// Dispose writes this flag on the test thread and the polling thread reads it, so it is
        /// volatile.
        /// </summary>
        volatile bool done;

        public AddIn() : this(true) { }

        public AddIn(bool freshTrial)
        {
            // Passing false keeps whatever trial state a test stamped beforehand, as ConnectTests
            // does with an expired trial.
            if (freshTrial)
                Licence.Reset();
            // The poller must already run before OnConnection, because connecting can show a modal
            // dialog (the licence one in ConnectTests) that would otherwise block.
            user = new Thread(delegate()
            {
                for (; !done; Thread.Sleep(50))
                    AnswerDialogs();
            });
            // As a background thread it cannot keep the test process alive.
            user.IsBackground = true;
            user.Start();
            Array custom = new object[0];
            Connect.OnConnection(App, 0, null, ref custom);
        }

        public Map Map { get { return App.ActiveMap; } }

        /// <summary>
        /// This is static add-in state, so it is shared by every AddIn instance.
        /// </summary>
        public Hashtable Selected { get { return ShapeController.SelectedShapes; } }

        public void Dispose()
        {
            Array custom = new object[0];
            Connect.OnDisconnection(0, ref custom);
            // The flag is set only after disconnecting, so dialogs shown during disconnection
            // still get answered.
            done = true;
            Licence.Reset();
        }

        /// <summary>Runs a command by its name, as MapPoint's Tools menu does.</summary>
        public void Invoke(string methodName)
        {
            // Every command with that method name runs, and nothing runs if none is registered.
            // The target method must take no parameters, since null is passed as the argument
            // list.
            foreach (Command cmd in App.Commands)
                if (cmd.MethodName == methodName)
                    cmd.Target.GetType().GetMethod(methodName).Invoke(cmd.Target, null);
        }

        /// <summary>The closed ring through the given latitude, longitude pairs.</summary>
        public static Location[] Ring(Map map, params double[] latLon)
        {
            // There are n = Length/2 points plus one slot for the closing repeat, and an odd
            // trailing value is ignored. For example, 50,0,51,0,51,1 gives four locations, the
            // last equal to the first.
            Location[] ring = new Location[latLon.Length / 2 + 1];
            for (int i = 0; i < latLon.Length / 2; i++)
                ring[i] = map.GetLocation(latLon[2 * i], latLon[2 * i + 1]);
            ring[ring.Length - 1] = ring[0];
            return ring;
        }

        public Shape AddShape(string name, params double[] latLon)
        {
            Shape shape = Map.Shapes.AddPolyline(Ring(Map, latLon));
            shape.Name = name;
            return shape;
        }

        public void Select(Shape shape)
        {
            // Invoking SelectShape on a shape that is already selected deselects it, as
            // ConnectTests shows.
            Map.Selection = shape;
            Invoke("SelectShape");
        }

        public Shape MapShape(string name)
        {
            foreach (Shape s in Map.Shapes)
                if (s.Name == name)
                    return s;
            return null;
        }

        /// <summary>Exports through the Export command, with these choices in the export dialog.</summary>
        public void Export(ExportType type, string file, bool allShapes, bool pushpins, bool closeShapes = true,
            ParameterModel.CoordSysTypeEnum coordSys = ParameterModel.CoordSysTypeEnum.GeographicWGS84)
        {
            // The export dialog shows these PM values, and the poller then clicks its OK.
            ParameterModel pm = ShapeController.PM;
            pm.ExportExtensionIndex = type;
            pm.DefaultExportFile = file;
            pm.ExportAllShapes = allShapes;
            pm.ExportPushpins = pushpins;
            pm.ExportCloseAllShapes = closeShapes;
            pm.CoordSystemTypeToUse = coordSys;
            Invoke("Export");
        }

        // the files of one test run, in a directory that the next run clears first
        static readonly string tempDir = NewTempDir();

        static string NewTempDir()
        {
            // The directory name is fixed and is emptied when the class is first used, so a run's
            // files stay until the next run.
            string dir = Path.Combine(Path.GetTempPath(), "PriroMexTests");
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string TempFile(string ext)
        {
            // A random name per call keeps tests from sharing files.
            return Path.Combine(tempDir, Path.GetRandomFileName() + ext);
        }

        // the user: continues the trial, takes each dialog's OK and answers Yes to each question,
        // on the dialog's own thread
        void AnswerDialogs()
        {
            // The open forms are copied first. If reading OpenForms from this thread throws
            // because the collection changed, this round is skipped.
            List<Form> forms = new List<Form>();
            try
            {
                foreach (Form f in System.Windows.Forms.Application.OpenForms)
                    forms.Add(f);
            }
            catch (InvalidOperationException)
            {
                return;
            }
            foreach (Form form in forms)
            {
                Form f = form;
                try
                {
                    // BeginInvoke throws for a form without a live handle. Such a form is ignored,
                    // and the next poll retries.
                    f.BeginInvoke((MethodInvoker)delegate { AnswerDialog(f); });
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        void AnswerDialog(Form f)
        {
            // These checks run again on the form's thread, because the form may have closed since
            // the poll.
            if (f.IsDisposed || !f.Modal || !f.Visible)
                return;
            lock (Dialogs)
                Dialogs.Add(f.Text);
            if (!Answer(f))
            {
                // The nag form tries Continue Trial first and clicks Cancel only if no enabled
                // Continue Trial button is found.
                if (f is NagForm)
                    Click(f, "Continue Trial", "Cancel");
                else if (f is ExportOptionsForm)
                    Click(f, "OKButton");
                else if (f is BoundaryDlg)
                    Click(f, "buttonOK");
                else
                    f.DialogResult = DialogResult.Yes;
            }
        }

        /// <summary>Clicks the first of the named or labelled buttons that is enabled.</summary>
        public static void Click(Control form, params string[] names)
        {
            // Names are tried in order, and the whole control tree is searched for each name. A
            // button matches by Name or by Text, and only the first enabled match is clicked.
            foreach (string name in names)
                foreach (Control c in All(form))
                    if (c is Button && c.Enabled && (c.Name == name || c.Text == name))
                    {
                        ((Button)c).PerformClick();
                        return;
                    }
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                // The walk is depth-first, with each control yielded before its children.
                foreach (Control d in All(c))
                    yield return d;
            }
        }
    }
}
