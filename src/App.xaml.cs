using System;
using System.Threading.Tasks;
using System.Windows;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Single-instance : si DiagHub est déjà ouvert, on lui demande de passer au premier
            // plan et on quitte ce processus (évite les doublons).
            if (DiagHubv2.MainWindow.SignalExistingInstance())
            {
                // Each refusal path calls Shutdown and then returns before base.OnStartup, so the
                // main window is never opened.
                Shutdown();
                return;
            }

            // Auto-élévation immédiate : un double-clic simple fait apparaître UNE popup UAC
            // seulement (avant la fenêtre d'activation), pas deux.
            // Bypass debug : variable d'env. DIAGHUB_LAYOUTDUMP=1 empêche toute relance admin.
            if (Environment.GetEnvironmentVariable("DIAGHUB_LAYOUTDUMP") != "1" && DiagHubv2.MainWindow.TryAutoElevateAtStartup())
            {
                Shutdown();
                return;
            }

            // Crée la tâche planifiée de relance silencieuse au tout premier lancement (hors auto-élévation).
            Task.Run(() => DiagHubv2.MainWindow.EnsureElevationTask());

            // Vérif rapide côté client : demande le code s'il n'est pas encore activé.
            if (!ActivationService.IsActivated())
            {
                // Without explicit shutdown mode, closing the activation dialog, the only open
                // window, would end the application before the main window is ever created.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                var win = new ActivationWindow();
                win.ShowDialog();
                // Restored right after the dialog, so closing the main window later ends the app
                // normally.
                ShutdownMode = ShutdownMode.OnLastWindowClose;

                // The activation state is checked again here instead of relying on the dialog,
                // because Escape or a plain close also return from ShowDialog.
                if (!ActivationService.IsActivated())
                {
                    Shutdown();
                    return;
                }
            }

            // Anti-partage : refuse si ce code a déjà été activé sur un autre appareil.
            if (!ActivationService.IsFingerprintValid())
            {
                System.Windows.MessageBox.Show(
                    "Ce code a déjà été activé sur un autre appareil.\n\n" +
                    "Contacte Julien pour obtenir un accès.",
                    "DiagHub : Accès refusé",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                Shutdown();
                return;
            }

            // Vérification que le code n'a pas été révoqué côté serveur (même s'il est encore
            // stocké en local).
            if (!ActivationService.IsActiveOnServer(ActivationService.GetActivatedCode()))
            {
                System.Windows.MessageBox.Show(
                    "Ton accès à DiagHub a été révoqué.\n\n" +
                    "Contacte Julien pour plus d'informations.",
                    "DiagHub : Accès révoqué",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                // The stored activation is cleared so the next launch asks for a code again
                // instead of repeating the revoked one.
                ActivationService.ClearActivation();
                Shutdown();
                return;
            }

            // This is reached only once every check has passed, and only then is the main window
            // created and shown.
            base.OnStartup(e);
            MainWindow = new DiagHubv2.MainWindow();
            MainWindow.Show();
        }
    }
}
