/*
 * MapPoint loads this add-in, and its commands work on shared state kept in static members of
 * ShapeController: the application, its active map, the ParameterModel and the selected shapes,
 * keyed by shape name. Every command runs inside Run, so an exception ends that command and is
 * shown as a warning box. The shape commands first read the selected shapes' points from the map,
 * then delete the shapes they replace and plot the results, which also become selected.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Interop.MapPoint;
using MapPoint = Interop.MapPoint;

namespace PriroMex
{
    /// <summary>
    /// The add-in class that MapPoint loads. OnConnection checks the licence and, only if that
    /// passes, adds the add-in's commands to MapPoint's Tools menu. Each command works on the
    /// active map and the selected shapes kept in ShapeController.
    /// </summary>
    public class Connect
    {
        /// <summary>
        /// Set only after the licence passes and the shared state is in place; OnDisconnection does
        /// nothing while it is false.
        /// </summary>
        private bool bConnected;

        public void OnConnection(object Application, int ConnectMode, object AddInInst, ref Array custom)
        {
            // Created before the licence check and simply dropped when the check fails.
            ParameterModel pm = new ParameterModel();
            bool bLicensed;
            try
            {
                // An exception from verification counts the same as a failed check.
                bLicensed = new KeyVerifier().CheckKeyOkay();
            }
            catch
            {
                bLicensed = false;
            }
            if (!bLicensed)
                return;

            ShapeController.MapPointApp = (MapPoint.Application)Application;
            // The map is read once, here; every command works on this stored map object.
            ShapeController.ActiveMap = ShapeController.MapPointApp.ActiveMap;
            ShapeController.PM = pm;
            ShapeController.SelectedShapes = new Hashtable();
            bConnected = true;

            MapPoint.Application app = ShapeController.MapPointApp;
            // The second argument is the name of the public method MapPoint calls on this object,
            // so these strings must match the method names below.
            app.AddCommand("PriroMex: Select / Deselect Shape", "SelectShape", this);
            app.AddCommand("PriroMex: Deselect All Shapes", "DeselectAll", this);
            app.AddCommand("PriroMex: Import...", "Import", this);
            app.AddCommand("PriroMex: Export...", "Export", this);
            app.AddCommand("PriroMex: Boundary Shape...", "Boundary", this);
            app.AddCommand("PriroMex: Union of Selected Shapes", "Union", this);
            app.AddCommand("PriroMex: Intersect Two Selected Shapes", "Intersect", this);
            app.AddCommand("PriroMex: Simplify Selected Shapes", "Simplify", this);
        }

        public void OnDisconnection(int RemoveMode, ref Array custom)
        {
            if (!bConnected)
                return;
            // Runs through Run, so a failure shows a message and the settings are still saved.
            DeselectAll();
            PM.SaveSettings();
        }

        private static ParameterModel PM
        {
            get { return ShapeController.PM; }
        }

        private static Map ActiveMap
        {
            get { return ShapeController.ActiveMap; }
        }

        private static Hashtable SelectedShapes
        {
            get { return ShapeController.SelectedShapes; }
        }

        // runs a command, telling the user what went wrong
        private static void Run(string sCommand, MethodInvoker command)
        {
            try
            {
                command();
            }
            catch (Exception e)
            {
                MessageBox.Show(null, "There was an error during " + sCommand + ":\n" + e.Message,
                    "PriroMex: " + sCommand, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The map's selected shape goes into the selected shapes, or out if already there
        /// </summary>
        public void SelectShape()
        {
            Run("Select", delegate
            {
                // A selection that is not a shape, or no selection at all, gives null.
                Shape oShp = ActiveMap.Selection as Shape;
                if (oShp == null)
                {
                    MessageBox.Show(null, "Please select a shape on the map first.", "PriroMex: Select",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // Found by the map shape's name, so choosing an already selected shape toggles it
                // off.
                MPShape mp = SelectedShapes[oShp.Name] as MPShape;
                if (mp != null)
                {
                    // Taken off the map's display before it leaves the table.
                    mp.DeSelect(ActiveMap);
                    SelectedShapes.Remove(mp.Name);
                    return;
                }
                mp = new MPShape(oShp, PM);
                SelectedShapes.Add(mp.Name, mp);
            });
        }

        public void DeselectAll()
        {
            Run("Deselect", delegate
            {
                foreach (MPShape mp in SelectedShapes.Values)
                    mp.DeSelect(ActiveMap);
                SelectedShapes.Clear();
            });
        }

        public void Import()
        {
            Run("Import", delegate
            {
                using (OpenFileDialog openDialog = new OpenFileDialog())
                {
                    openDialog.Filter = ImportExportFactory.ImportFileSpec;
                    openDialog.InitialDirectory = PM.DefaultDirectory;
                    if (openDialog.ShowDialog() == DialogResult.OK)
                        ImportFile(openDialog.FileName);
                }
            });
        }

        internal void ImportFile(string sFile)
        {
            // The format is chosen from the file's extension. ImportFile does not go through Run,
            // so its exceptions reach its caller.
            IImportExport ie = ImportExportFactory.Create(Path.GetExtension(sFile), ActiveMap, PM);
            if (!ie.CanImport())
            {
                MessageBox.Show(null, "PriroMex cannot import" + ie.FormatName + ".", "PriroMex: Import",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ie.Import(sFile);
        }

        public void Export()
        {
            Run("Export", delegate
            {
                using (ExportOptionsForm form = new ExportOptionsForm(PM))
                {
                    if (form.ShowDialog() != DialogResult.OK)
                        return;
                    // The export format comes from the form's type choice, not from the file
                    // name's extension.
                    IImportExport ie = ImportExportFactory.CreateExport(form.TypeIndex, ActiveMap, PM);
                    // Only this path gets the pushpin option; the other path exports the selected
                    // shapes.
                    if (form.ExportAllShapes)
                        ie.ExportAllShapes(form.FileName, SelectedShapes, ActiveMap, form.ExportPushpins);
                    else
                        ie.Export(form.FileName, SelectedShapes, ActiveMap);
                    // Settings are saved only after OK and an export that did not throw.
                    PM.SaveSettings();
                }
            });
        }

        public void Boundary()
        {
            Run("Boundary Shape", delegate
            {
                using (BoundaryDlg dlg = new BoundaryDlg(PM, ActiveMap, SelectedShapes))
                {
                    // The dialog's result is not checked; a calculated hull alone decides whether
                    // anything is plotted.
                    dlg.ShowDialog();
                    if (dlg.CalculatedHull != null)
                        PlotAndSelect(dlg.CalculatedHull);
                }
            });
        }

        public void Union()
        {
            Run("Union", delegate
            {
                MPShape[] shapes = DigitizeSelected();
                if (shapes.Length < 2)
                {
                    MessageBox.Show(null, "Please select at least two shapes.", "PriroMex: Union",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // shapes[0] gathers the union, and UnionWith returns true for each shape it
                // merged. With A, B and C where only B overlaps A, replaced holds A and B, and C
                // stays selected and on the map.
                MPShape union = shapes[0];
                ArrayList replaced = new ArrayList();
                replaced.Add(union);
                for (int i = 1; i < shapes.Length; i++)
                {
                    if (union.UnionWith(shapes[i]))
                        replaced.Add(shapes[i]);
                }
                // replaced always holds the first shape, so fewer than two means nothing was
                // merged.
                if (replaced.Count < 2)
                {
                    MessageBox.Show(null, "The selected shapes do not overlap.", "PriroMex: Union",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // The first shape is removed from the table too, so that PlotAndSelect can add the
                // same object, now holding the union, under its name without a duplicate key.
                foreach (MPShape mp in replaced)
                {
                    mp.DeleteMapPointShape(ActiveMap);
                    SelectedShapes.Remove(mp.Name);
                }
                PlotAndSelect(union);
            });
        }

        public void Intersect()
        {
            Run("Intersect", delegate
            {
                MPShape[] shapes = DigitizeSelected();
                if (shapes.Length != 2)
                {
                    MessageBox.Show(null, "Please select exactly two shapes.", "PriroMex: Intersect",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                Hashtable pieces = new Hashtable();
                // IntersectWith fills pieces with the overlap; a piece may be one of the two input
                // shapes itself.
                shapes[0].IntersectWith(shapes[1], pieces);
                if (pieces.Count == 0)
                {
                    MessageBox.Show(null, "The selected shapes do not overlap.", "PriroMex: Intersect",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                foreach (MPShape piece in pieces.Values)
                {
                    // a shape inside the other is itself the intersection: plot a copy of it
                    MPShape mp = piece;
                    // The input is still in SelectedShapes under its name, so plotting the object
                    // itself would add that key a second time.
                    if (mp == shapes[0] || mp == shapes[1])
                    {
                        mp = new MPShape(PM);
                        mp.CopyShape(piece);
                    }
                    PlotAndSelect(mp);
                }
            });
        }

        public void Simplify()
        {
            Run("Simplify", delegate
            {
                // Any unit other than kilometres is treated as miles when the tolerance is
                // applied.
                bool bMiles = ActiveMap.Application.Units != GeoUnits.geoKm;
                foreach (MPShape mp in DigitizeSelected())
                {
                    int nBefore = mp.NumberOfCoords;
                    // Returns the simplified point count; the result is held by the shape until
                    // DiscardSimplify or KeepSimplify decides it.
                    int nAfter = mp.CalcSimplify(PM.SimplifyTolerance, bMiles);
                    if (MessageBox.Show(null, "Simplifying " + mp.Name + " reduces its points from " + nBefore +
                        " to " + nAfter + ". Keep the simplified shape?", "PriroMex: Simplify",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        // Any answer other than Yes, including closing the box, keeps the original
                        // points.
                        mp.DiscardSimplify();
                    }
                    else if (mp.KeepSimplify(ActiveMap))
                    {
                        // The shape leaves the selection only when KeepSimplify returns true.
                        SelectedShapes.Remove(mp.Name);
                    }
                }
            });
        }

        // the selected shapes with their points read from the map
        private static MPShape[] DigitizeSelected()
        {
            MPShape[] shapes = new MPShape[SelectedShapes.Count];
            // Copied to an array so that the commands can remove entries from the table while
            // looping over the shapes.
            SelectedShapes.Values.CopyTo(shapes, 0);
            foreach (MPShape mp in shapes)
                mp.Digitize(ActiveMap);
            return shapes;
        }

        private static void PlotAndSelect(MPShape mp)
        {
            mp.Plot(ActiveMap);
            // Hashtable.Add throws if a shape of the same name is already selected, and Run
            // reports it.
            SelectedShapes.Add(mp.Name, mp);
        }
    }
}
