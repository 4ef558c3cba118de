/*
 * Small helpers shared through static Funkce instances in EetSender and Program: a timestamped
 * append-only log, a modal password prompt and two date calculations.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;


namespace eetw
{
    public class Funkce{
        /*==============================================
         *  GetQuarter
         * =============================================*/
        public int GetQuarter(DateTime date)
        {
            // Months 4 to 6 give 1, 7 to 9 give 2, 10 to 12 give 3, and 1 to 3 fall through to 4.
            if (date.Month >= 4 && date.Month <= 6)
                return 1;
            else if (date.Month >= 7 && date.Month <= 9)
                return 2;
            else if (date.Month >= 10 && date.Month <= 12)
                return 3;
            else
                return 4;
        }

        /*==============================================
         *  GetLastDateOfMonth
         * =============================================*/
        public DateTime GetLastDateOfMonth(DateTime date)
        {
            // DaysInMonth accounts for leap years, so February of a leap year gives day 29. The
            // time of day is dropped.
            return new DateTime(date.Year, date.Month, System.DateTime.DaysInMonth(date.Year, date.Month));
        }

        /*==============================================
         *  Log
        * ==============================================*/
        public void Log(string value)
        {
            // Opens eet.log beside the executable in append mode on each call and closes it at
            // once, so lines are kept even when Environment.Exit follows. The timestamp uses
            // DateTime's default current-culture format.
            using (StreamWriter w = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "eet.log", true))
            {
                w.WriteLine(DateTime.Now + " " + value);
            }
        }

        /// <summary>
        /// Builds a modal form with a masked text box prefilled from input. Enter and Esc map to OK
        /// and Cancel through AcceptButton and CancelButton. On OK, input receives the text; on any
        /// other result it becomes empty. The form is disposed either way.
        /// </summary>
        public DialogResult ShowInputDialog(ref string input)
        {
            System.Drawing.Size size = new System.Drawing.Size(400, 100);
            Form inputBox = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedDialog,
                ClientSize = size,
                Text = "Zadejte heslo k certifikátu pro EET"
            };

            TextBox textBox = new TextBox();
            textBox.Size = new Size(size.Width - 10, 23);
            textBox.Location = new Point(5, 25);
            textBox.Text = input;
            textBox.UseSystemPasswordChar = true;
            inputBox.Controls.Add(textBox);

            Button okButton = new Button();
            okButton.DialogResult = DialogResult.OK;
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.Text = "&OK";
            // On the 400 px width, OK spans 240 to 315 and Cancel spans 320 to 395, leaving a 5 px
            // gap between them and a 5 px right margin.
            okButton.Location = new System.Drawing.Point(size.Width - 80 - 80, 59);
            inputBox.Controls.Add(okButton);
            
            Button cancelButton = new Button();
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.Text = "&Cancel";
            cancelButton.Location = new System.Drawing.Point(size.Width - 80, 59);
            inputBox.Controls.Add(cancelButton);


            inputBox.AcceptButton = okButton;
            inputBox.CancelButton = cancelButton;

            DialogResult result = inputBox.ShowDialog();
            if (result == DialogResult.OK)
            {
                input = textBox.Text;
                inputBox.Dispose();
                return result;
            }
            else
            {
                input = "";
                inputBox.Dispose();
                return result;
            }
        }
    }
}
