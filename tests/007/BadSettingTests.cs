using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Jalvador.Tests.P007
{
    public class BadSettingTests
    {
        /// <summary>A host name that does not resolve stops the start with the error box, which names the
        /// setting.</summary>
        [Fact]
        public void UnresolvableHostNameIsReportedToTheUser()
        {
            string shown = ShownOnLoad("mpe_port=" + SimulatorProcess.FreePort(), "hostname=no.such.host.invalid");
            Assert.NotNull(shown);
            Assert.Contains("<hostname>no.such.host.invalid</hostname>", shown);
        }

        /// <summary>/register (like /unregister and /remove) must be the only argument: with a setting beside
        /// it the start ends with the error box instead of going on unregistered and without defaults.</summary>
        [Fact]
        public void RegisterWithASettingBesideItStopsTheStart()
        {
            Assert.Contains("Invalid mix of parameters", ShownOnLoad("/register", "mpe_port=" + SimulatorProcess.FreePort()));
        }

        /// <summary>Loads the settings on a UI thread of its own, where the load must fail; returns the text of
        /// the error box, which is read and closed from a timer of its own modal loop.</summary>
        static string ShownOnLoad(params string[] args)
        {
            Exception failure = null;
            string shown = null;
            var ui = new System.Threading.Thread(() =>
            {
                try
                {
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
                        Assert.False(form.load_parameters(args));
                    }
                }
                catch (Exception e) { failure = e; }
            });
            ui.SetApartmentState(System.Threading.ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(60000));
            if (failure != null) throw new Exception("load", failure);
            return shown;
        }

        /// <summary>The text of Mono's message box form (it draws its text itself, with no label).</summary>
        static string MessageOf(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(box);
        }
    }
}
