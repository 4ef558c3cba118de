using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace eetw.Tests
{
    public class PasswordDialogTests
    {
        [Fact]
        public void DialogMasksAndReturnsTypedPassword()
        {
            bool masked = false;
            Timer timer = new Timer { Interval = 200 };
            // The timer ticks inside the dialog's modal loop: it types the password and presses OK
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                Form dialog = Application.OpenForms.Cast<Form>().Single();
                TextBox box = dialog.Controls.OfType<TextBox>().Single();
                masked = box.PasswordChar != '\0';
                box.Text = EetwRun.Password;
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();

            string password = "";
            Assert.Equal(DialogResult.OK, new Funkce().ShowInputDialog(ref password));
            Assert.Equal(EetwRun.Password, password);
            Assert.True(masked);
        }
    }
}
