/*
 * Builds the test accounts and runs the generation with references on. From the callback given to
 * Run, it waits for the references dialog, types a value into it and presses OK or Annuler. The
 * XML written is then checked: after OK the typed value comes as field 9101 right after field 102,
 * and after Annuler there is no field 9101.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace eCDFObjects.Tests
{
    /// <summary>
    /// Needs a display (xvfb-run): the dialog opens on the worker's thread and the test fills it
    /// there as a user would, then presses a button.
    /// </summary>
    public class AddReferFormTests
    {
        /// <summary>
        /// Polls the open forms for up to 30 seconds and fails the test if none becomes visible.
        /// </summary>
        private static Form WaitForDialog()
        {
            Form dialog = null;
            Assert.True(SpinWait.SpinUntil(() =>
            {
                dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
                return dialog != null;
            }, 30000), "Le dialogue des références ne s'est pas ouvert.");
            return dialog;
        }

        /// <summary>
        /// Depth-first: each control is tested, then its children, so controls inside the scrolling
        /// panel are found; the first match in control order wins.
        /// </summary>
        private static T Find<T>(Control _parent, Func<T, bool> _condition) where T : Control
        {
            foreach (Control control in _parent.Controls)
            {
                T found = (control as T != null && _condition((T)control)) ? (T)control : Find(control, _condition);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        [Theory]
        [InlineData("OK", "Note 5")]
        [InlineData("Annuler", null)]
        public void TheReferenceTypedInTheDialogIsWrittenNextToItsAmount(string _bouton, string _attendu)
        {
            using (Databases db = new Databases())
            {
                Comptabilite.Remplir(db, 2024);
                Generation gen = new Generation(db);
                gen.Reference = true;
                gen.Run(w =>
                {
                    Form dialog = WaitForDialog();
                    // The dialog's controls belong to the thread that opened it, so they are read
                    // and clicked through Invoke.
                    dialog.Invoke((MethodInvoker)delegate
                    {
                        Assert.NotNull(Find<Label>(dialog, l => l.Text == "Actif immobilisé"));
                        // Only the Actif immobilisé line has a reference code in the test
                        // accounts, so the first text box is that line's box.
                        Find<TextBox>(dialog, t => true).Text = "Note 5";
                        Find<Button>(dialog, b => b.Text == _bouton).PerformClick();
                    });
                });

                Assert.Null(gen.Completed.Error);
                XElement[] champs = gen.Xml().Descendants(Generation.Ns + "Declaration").First().Element(Generation.Ns + "FormData").Elements().ToArray();
                int i102 = Array.FindIndex(champs, c => (string)c.Attribute("id") == "102");
                XElement suivant = champs[i102 + 1];
                if (_attendu == null)
                {
                    Assert.DoesNotContain(champs, c => (string)c.Attribute("id") == "9101");
                }
                else
                {
                    Assert.Equal("9101", (string)suivant.Attribute("id"));
                    Assert.Equal(_attendu, suivant.Value);
                }
            }
        }
    }
}
