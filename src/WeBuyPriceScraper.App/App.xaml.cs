using System.Windows;

namespace WeBuyPriceScraper.App
{
    public partial class App : Application
    {
        /// <summary>
        /// The name has no Global\ prefix, so the lock only covers copies started in the same
        /// Windows session.
        /// </summary>
        private const string MutexName = "WeBuyPriceScraper_SingleInstance_Mutex";
        private System.Threading.Mutex? _instanceMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Check for existing instance using a named mutex
            _instanceMutex = new System.Threading.Mutex(true, MutexName, out bool createdNew);
            
            // Ownership was requested, but it is held only when this call created the mutex;
            // otherwise another process owns it.
            if (!createdNew)
            {
                // Another instance is already running
                MessageBox.Show(
                    "WeBuyPriceScraper.App is already running!\n\n" +
                    "Only one instance of the application can run at a time.\n" +
                    "Please close the existing instance before starting a new one.",
                    "Application Already Running",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                
                // Clean up and exit
                _instanceMutex.Dispose();
                _instanceMutex = null;
                this.Shutdown();
                return;
            }
            
            // This is the first instance, continue with normal startup
            base.OnStartup(e);
        }
        
        protected override void OnExit(ExitEventArgs e)
        {
            // Release the mutex when the application exits
            if (_instanceMutex != null)
            {
                // ReleaseMutex throws unless the calling thread owns the mutex, so it is reached
                // only in the first copy and runs on the UI thread that acquired it at startup.
                _instanceMutex.ReleaseMutex();
                _instanceMutex.Dispose();
                _instanceMutex = null;
            }
            
            base.OnExit(e);
        }
    }
}
