/*
 * Code-behind for the shell control. After its markup loads, mouse clicks on two images and four
 * coloured rectangles make it speak text aloud. Each handler starts a new task that creates a
 * speech synthesizer, speaks either a fixed phrase or a resource string, and then disposes of it.
 * The UI thread therefore returns at once while speech plays.
 */
using System.Collections.Concurrent;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NAudio.Wave;
using Valmebex.SydeRex.Properties;

namespace Valmebex.SydeRex.Presentation.Views
{
    /// <summary>
    ///     <see cref="UserControl" /> for the shell. This control acts as an anchor for all other
    ///     <see cref="UserControl" />s and just houses the main header / content areas of the application.
    /// </summary>
    public partial class ShellView : UserControl
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public ShellView()
        {
            // Builds the elements declared in the markup; it must run before any of them is
            // touched.
            this.InitializeComponent();
        }


        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Speak blocks until the phrase ends, so it runs on a pool thread. Each click gets its
            // own synthesizer, so rapid clicks can speak at the same time.
            Task task = new Task(() => { using (var ss = new System.Speech.Synthesis.SpeechSynthesizer()) ss.Speak("Focus Three"); });
            task.Start();
        }
        private void Image_MouseDown2(object sender, MouseButtonEventArgs e)
        {
            Task task = new Task(() => { using (var ss = new System.Speech.Synthesis.SpeechSynthesizer()) ss.Speak("Enigma Three m"); });
            task.Start();
        }

        private void Rectangle_Red(object sender, MouseButtonEventArgs e)
        {
            // The phrase is read from the resource string when the task runs, not when the click
            // arrives.
            Task task = new Task(() => { using (var ss = new System.Speech.Synthesis.SpeechSynthesizer()) ss.Speak(Valmebex.SydeRex.Properties.Resources.sSideInfoRed); });
            task.Start();
        }

        private void Rectangle_Orange(object sender, MouseButtonEventArgs e)
        {
            Task task = new Task(() => { using (var ss = new System.Speech.Synthesis.SpeechSynthesizer()) ss.Speak(Valmebex.SydeRex.Properties.Resources.sSideInfoOrange); });
            task.Start();
        }

        private void Rectangle_Green(object sender, MouseButtonEventArgs e)
        {
            Task task = new Task(() => { using (var ss = new System.Speech.Synthesis.SpeechSynthesizer()) ss.Speak(Valmebex.SydeRex.Properties.Resources.sSideInfoGreen); });
            task.Start();
        }

        private void Rectangle_Blue(object sender, MouseButtonEventArgs e)
        {
            // The task is started and not awaited, so an error raised while speaking stays inside
            // the task.
            Task task = new Task(() => { using (var ss = new System.Speech.Synthesis.SpeechSynthesizer()) ss.Speak(Valmebex.SydeRex.Properties.Resources.sSideInfoBlue); });
            task.Start();
        }
    }
}
