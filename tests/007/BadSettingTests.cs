using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Jalvador.Tests.P007
{
    public class BadSettingTests
    {
        /// <summary>A host name that does not resolve stops the start with the error box, which names the
        /// setting; the box is read and closed from a timer of its own modal loop.</summary>
        [Fact]
        public void UnresolvableHostNameIsReportedToTheUser()
        {
            Exception failure = null;
            var ui = new System.Threading.Thread(() =>
            {
                try { LoadWithBadHost(); }
                catch (Exception e) { failure = e; }
            });
            ui.SetApartmentState(System.Threading.ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(60000));
            if (failure != null) throw new Exception("load", failure);
        }

        static void LoadWithBadHost()
        {
            string shown = null;
            using (var timer = new Timer { Interval = 200 })
            using (var form = new SimulatorForm.Main())
            {
                timer.Tick += (s, e) =>
                {
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "MC400Simulator" && f != form);
                    if (box == null) return;
                    shown = MessageOf(box);
                    box.Close();
                };
                timer.Start();
                Assert.False(form.load_parameters(new[] { "mpe_port=" + SimulatorProcess.FreePort(), "hostname=no.such.host.invalid" }));
            }
            Assert.NotNull(shown);
            Assert.Contains("<hostname>no.such.host.invalid</hostname>", shown);
        }

        /// <summary>The text of Mono's message box form (it draws its text itself, with no label).</summary>
        static string MessageOf(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(box);
        }
    }
}
