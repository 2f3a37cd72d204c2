using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo
{
    /// <summary>
    /// Shared header clock. PropertyChanged.Fody weaves change notification into the
    /// CurrentDeviceTime setter, so each once-per-second assignment updates bound views.
    /// </summary>
    public class InformacaoHeader : IDisposable, INotifyPropertyChanged
    {
        private Timer timer;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime CurrentDeviceTime { get; set; }

        public void StartHorario()
        {
            // If the timer is already running, return. The Elapsed handler is attached once, when
            // the timer is made, so a start after a stop does not attach another.
            if (timer != null && timer.Enabled)
                return;

            if (timer == null)
            {
                timer = new Timer(interval: 1000);
                timer.Elapsed += Timer_Elapsed;
            }

            timer.Start();
        }

        public void StopHorario()
        {
            timer?.Stop();
        }

        public void Dispose()
        {
            timer?.Dispose();
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, not the UI thread.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CurrentDeviceTime = DateTime.Now;
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }

}
