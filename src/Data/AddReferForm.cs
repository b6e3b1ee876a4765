/*
 * Collects the lines of both lists whose CodeReference is not empty, balance sheet first. It shows
 * one row per line with its code, its label and a text box holding its current reference value.
 * The rows are built in rubriclist order, so valeurlist[i] is the box of rubriclist[i], and
 * pressing OK copies each box back into its line by that index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace eCDFObjects.Data
{
    /// <summary>
    /// Dialog that lists the balance sheet and profit and loss lines carrying a reference code, and
    /// lets the user type the reference value of each. OK stores the values typed; Cancel changes
    /// nothing.
    /// </summary>
    class AddReferForm : Form
    {
        #region Member fields

        private List<CRubriqueBP> rubriclist;
        private List<TextBox> valeurlist;

        #endregion

        #region Construction

        /// <summary>
        /// Either list may be null when its part was not built.
        /// </summary>
        internal AddReferForm(List<CRubriqueBP> _rubriclistbl, List<CRubriqueBP> _rubriclistpp)
        {
            rubriclist = new List<CRubriqueBP>();
            valeurlist = new List<TextBox>();
            foreach (List<CRubriqueBP> _rubriclist in new List<CRubriqueBP>[] { _rubriclistbl, _rubriclistpp })
            {
                if (_rubriclist != null)
                {
                    // A line whose reference code is the empty string gets no row; a null list
                    // adds nothing.
                    rubriclist.AddRange(_rubriclist.FindAll(delegate(CRubriqueBP rbp) { return rbp.CodeReference != ""; }));
                }
            }

            Text = "Ajout des références";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(560, 400);

            // Only this 350-pixel panel scrolls, so with a long list the buttons at y 362 stay
            // visible below it.
            Panel panelrubriques = new Panel();
            panelrubriques.AutoScroll = true;
            panelrubriques.Location = new Point(0, 0);
            panelrubriques.Size = new Size(560, 350);
            // Rows are 28 pixels apart, starting at 10, and the labels sit 3 pixels lower to line
            // up with the box text. The third row's box is therefore at y 66 and its labels at y
            // 69.
            int y = 10;
            foreach (CRubriqueBP crbp in rubriclist)
            {
                Label labelcode = new Label();
                labelcode.Text = crbp.Code;
                labelcode.Location = new Point(10, y + 3);
                labelcode.Size = new Size(90, 20);
                Label labellibelle = new Label();
                labellibelle.Text = crbp.Libelle;
                labellibelle.Location = new Point(100, y + 3);
                labellibelle.Size = new Size(300, 20);
                TextBox textvaleur = new TextBox();
                textvaleur.Text = crbp.ValeurReference;
                textvaleur.Location = new Point(410, y);
                textvaleur.Size = new Size(120, 20);
                panelrubriques.Controls.Add(labelcode);
                panelrubriques.Controls.Add(labellibelle);
                panelrubriques.Controls.Add(textvaleur);
                valeurlist.Add(textvaleur);
                y += 28;
            }

            Button buttonok = new Button();
            buttonok.Text = "OK";
            buttonok.Location = new Point(370, 362);
            // With DialogResult set, a click closes a dialog shown modally, and the Click handler
            // has copied the values by then.
            buttonok.DialogResult = DialogResult.OK;
            buttonok.Click += buttonok_Click;
            Button buttonannuler = new Button();
            buttonannuler.Text = "Annuler";
            buttonannuler.Location = new Point(460, 362);
            // Cancel has no handler, so Cancel, Escape or closing the window leaves every line's
            // value as it was.
            buttonannuler.DialogResult = DialogResult.Cancel;

            Controls.Add(panelrubriques);
            Controls.Add(buttonok);
            Controls.Add(buttonannuler);
            AcceptButton = buttonok;
            CancelButton = buttonannuler;
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Every line is written, including untouched ones, which get back the text they started
        /// with; a cleared box stores an empty string.
        /// </summary>
        private void buttonok_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < rubriclist.Count; i++)
            {
                rubriclist[i].ValeurReference = valeurlist[i].Text;
            }
        }

        #endregion
    }
}
