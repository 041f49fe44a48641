/*
 * Finds a Chromium browser, preferring msedge.exe over chrome.exe, and opens the game URL in app
 * mode with a profile folder under local app data. Main creates that folder, then turns hardware
 * acceleration back on in the profile's Local State before the browser starts and reads it. If
 * neither executable is found, the URL goes to the shell instead, which opens the default browser
 * without the profile or flags.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

// Petit lanceur : ouvre Naruto Ultimate Fire sur Edge en mode "application"
// (plein ecran sans barre d'adresse), avec le meme profil que le moteur natif.
static class Lanceur
{
    const string URL = "https://partie-jeu.example/?app";

    [STAThread]
    static void Main()
    {
        // meme profil que le jeu natif encapsule (AppData\Local\NaruTeuFeuTeu\profil)
        string profil = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "NaruTeuFeuTeu", "profil");
        // Does nothing if the folder already exists; ForcerAcceleration needs it in place to write
        // Local State.
        Directory.CreateDirectory(profil);

        // Chrome is tried only when Edge gives null.
        string navigateur = Trouver("msedge.exe",
            @"Microsoft\Edge\Application\msedge.exe") ??
            Trouver("chrome.exe",
            @"Google\Chrome\Application\chrome.exe");

        if (navigateur == null)         // navigateur ordinaire en dernier recours
        {
            MessageBox.Show("Microsoft Edge est introuvable : le jeu va s'ouvrir dans ton navigateur.",
                "NaruTeuFeuTeu");
            Process.Start(URL);
            return;
        }

        // Has to run before launch, since the browser reads Local State when it starts.
        ForcerAcceleration(profil);     // remet l'accelerateur si ce profil l'avait coupe

        // The URL and profile path are quoted so a path with spaces stays one argument.
        string args =
            "--app=\"" + URL + "\" " +
            "--user-data-dir=\"" + profil + "\" " +
            "--start-maximized --no-first-run --no-default-browser-check " +
            "--autoplay-policy=no-user-gesture-required " +
            "--disable-features=Translate,msEdgeSidebarV2,msHubApps " +
            "--disable-background-timer-throttling --disable-renderer-backgrounding " +
            // acceleration GPU forcee (Edge la coupait sur cette machine) ;
            // sans effet sur un profil securise AppLocker (laisse en CPU dans ce cas)
            "--ignore-gpu-blocklist --enable-gpu-rasterization --enable-zero-copy " +
            "--use-angle=d3d11 --enable-webgl";

        var psi = new ProcessStartInfo(navigateur, args);
        psi.UseShellExecute = false;
        Process.Start(psi);
    }

    // remet "enabled": false -> true dans Local State
    // (Edge retire de lui-meme le GPU des profils qui plantent ; ici il plantait
    //  a cause d'un blocage applocker -.-, pas de la carte graphique)
    static void ForcerAcceleration(string profil)
    {
        try
        {
            string fichier = Path.Combine(profil, "Local State");
            if (!File.Exists(fichier))
            {
                // A fresh profile gets a minimal JSON with the flag already on.
                File.WriteAllText(fichier, "{\"hardware_acceleration_mode\":{\"enabled\":true}}");
                return;
            }
            string txt = File.ReadAllText(fichier);
            // Whitespace is allowed around colons and braces, and the match only hits when
            // "enabled" is the first key inside the object.
            string nv = Regex.Replace(txt,
                "\"hardware_acceleration_mode\"\\s*:\\s*\\{\\s*\"enabled\"\\s*:\\s*false",
                "\"hardware_acceleration_mode\":{\"enabled\":true");
            // The file is rewritten only when a false flag was actually replaced.
            if (nv != txt) File.WriteAllText(fichier, nv);
        }
        catch { /* pas bloquant : on lance quand meme, simplement en CPU */ }
    }

    static string Trouver(string exe, string relatif)
    {
        // 1) chemin rangé dans le registre par l'installeur
        foreach (var ruche in new RegistryKey[] {
            Registry.CurrentUser, Registry.LocalMachine })
        {
            // The App Paths default value holds the full exe path, and HKCU is checked before
            // HKLM.
            using (RegistryKey k = ruche.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exe))
            {
                string chemin = k == null ? null : k.GetValue("") as string;
                if (!string.IsNullOrEmpty(chemin) && File.Exists(chemin))
                    return chemin;
            }
        }
        // 2) emplacements classiques
        foreach (var d in new[] {
            Environment.SpecialFolder.ProgramFilesX86,
            Environment.SpecialFolder.ProgramFiles,
            Environment.SpecialFolder.LocalApplicationData })
        {
            // The first existing path wins, in the order of the roots above.
            string c = Path.Combine(Environment.GetFolderPath(d), relatif);
            if (File.Exists(c)) return c;
        }
        return null;
    }
}
