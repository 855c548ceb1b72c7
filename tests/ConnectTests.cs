/*
 * Checks that the add-in registers its commands only under a live trial, and that selecting a
 * shape recolours it while deselecting or disconnecting restores its colours.
 */
using System.IO;
using Interop.MapPoint;
using PriroMex;
using Xunit;

namespace Tests
{
    public class ConnectTests
    {
        [Fact]
        public void TrialStartsTheAddInAndAnExpiredOneDoesNot()
        {
            using (AddIn addIn = new AddIn())
                Assert.Equal(8, addIn.App.Commands.Count);

            // Stamping the trial and then passing false keeps the stamp: the add-in registers no
            // commands and shows its licence dialog, which the harness answers.
            Licence.StampTrial(15);
            using (AddIn addIn = new AddIn(false))
            {
                Assert.Empty(addIn.App.Commands);
                Assert.Contains("PriroMex: Licence", addIn.Dialogs);
            }
        }

        [Fact]
        public void SelectThenDeselectRestoresTheColours()
        {
            using (AddIn addIn = new AddIn())
            {
                Shape shape = addIn.AddShape("", 50, 0, 51, 0, 51, 1);
                shape.Line.ForeColor = 0x123456;
                shape.Fill.ForeColor = 0x00FF00;
                shape.Fill.Visible = true;
                addIn.Select(shape);
                Assert.Single(addIn.Selected);
                // Selecting a shape gives an unnamed shape a name.
                Assert.NotEqual("", shape.Name);
                Assert.NotEqual(0x123456, shape.Line.ForeColor);
                addIn.Select(shape);
                Assert.Empty(addIn.Selected);
                Assert.Equal(0x123456, shape.Line.ForeColor);
                Assert.Equal(0x00FF00, shape.Fill.ForeColor);
                Assert.True(shape.Fill.Visible);

                // closing the map deselects every shape
                addIn.Select(shape);
                // Dispose runs here and then again at the end of the using block, so a second
                // disconnect must also pass.
                addIn.Dispose();
                Assert.Equal(0x123456, shape.Line.ForeColor);
            }
        }
    }
}
