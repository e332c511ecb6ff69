/*
 * Picks one of five interface languages when the class is first used, then supplies short
 * translated texts and a matching site base address. Kies runs once, through the initializer of
 * Code. It takes the "taal" setting if that names a table in Woorden, otherwise the Windows UI
 * language if that has a table, otherwise "nl". Code is therefore always a key of Woorden, so T
 * and Site can index by it without checking. T looks a key up in the table for Code, then in the
 * Dutch table, and finally returns the key itself. Site reads its setting again on every get,
 * while the language stays fixed for the whole run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LeerkrachtTools
{
    /// <summary>
    /// De paar woorden die geen HTML zijn: de balk, de getekende tekst,
    /// de loginkaart op het bord en de stamper, en de site die bij de taal hoort.
    ///
    /// NL, EN, DE, FR en ES, zoals de rest.
    /// </summary>
    static class Taal
    {
        /// <summary>
        /// De woonplaats van de site. Een eigen adres uit de instellingen gaat voor,
        /// ook lokaal ontwikkelen.
        /// </summary>
        public static string Site
        {
            // Nothing is cached here: the "site" setting is read again on every access, so a
            // changed value applies on the next read. The language mapping below still follows
            // Code, which stays fixed from startup.
            get
            {
                // The "site" setting is read with "" passed as the fallback; a blank or unset
                // value simply fails every prefix test below and leads to the per-language
                // address.
                var eigen = Instelling.Lees("site", "");
                if (eigen.StartsWith("https://") || eigen.StartsWith("http://127.0.0.1") || eigen.StartsWith("http://localhost"))
                    return eigen.TrimEnd('/');

                // Code is always one of the five keys of Woorden, so the default branch is in
                // practice reached only for "nl". A language added to Woorden without its own case
                // here would silently get the Dutch address.
                switch (Code)
                {
                    case "en": return "https://site-en.example";
                    case "de": return "https://site-de.example";
                    case "fr": return "https://site-fr.example";
                    case "es": return "https://site-es.example";
                    default: return "https://site-nl.example";
                }
            }
        }

        /// <summary>
        /// Decides the interface language once. It is called only from the initializer of Code, and
        /// the order of preference is the explicit setting, then the Windows UI language, then
        /// Dutch. Every return path yields a key that exists in Woorden, which is the rule that
        /// lets T and Site index with Code directly and lets the switch in Site treat its default
        /// as Dutch.
        /// </summary>
        static string Kies()
        {
            // The stored value must equal a table key exactly. Dictionary's default string
            // comparer is ordinal and case-sensitive, so "EN" or "en-GB" is not found and the
            // choice falls through to Windows. An empty setting also fails the lookup and falls
            // through.
            var gekozen = Instelling.Lees("taal", "");
            if (Woorden.ContainsKey(gekozen)) return gekozen;

            // TwoLetterISOLanguageName gives only the language part of the culture, so a region
            // does not matter. For example, nl-BE gives "nl", de-AT gives "de" and en-US gives
            // "en". A UI language without a table, such as it-IT giving "it", fails the next check
            // and ends up as Dutch.
            var windows = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // Dutch is the last resort because the Dutch table is also the one T falls back on, so
            // choosing it never leaves a lookup without a second source.
            return Woorden.ContainsKey(windows) ? windows : "nl";
        }

        /// <summary>
        /// Het woord in de taal die draait, en in het Nederlands als die er niet is.
        /// Wat ontbreekt blijft in het Nederlands staan; een dichtgeklapte balkknop
        /// zonder naam is erger dan een beetje Nederlands.
        /// </summary>
        public static string T(string sleutel)
        {
            // A single out variable serves both TryGetValue calls. When the first lookup fails it
            // is reset to null, but the second call assigns it again, and the last branch returns
            // the key without using it.
            string woord;
            // Three-step chain, traced. With Code "de" and key "toon", the German table answers
            // "Leiste zeigen". If the German table lacked a key, the Dutch text would be returned
            // instead. A key that no table has, for example "foo", comes back as "foo", so a
            // misspelt key shows up as raw text instead of throwing. Indexing Woorden with Code
            // and with "nl" cannot raise KeyNotFoundException, because Kies only returns keys of
            // Woorden and "nl" is one of them. T does no formatting, so texts such as "updateKnop"
            // come back with their {0} placeholder still in place.
            return Woorden[Code].TryGetValue(sleutel, out woord) ? woord
                 : Woorden["nl"].TryGetValue(sleutel, out woord) ? woord
                 : sleutel;
        }

        /// <summary>
        /// Outer keys are two-letter language codes in the same form as TwoLetterISOLanguageName,
        /// so a Windows language can be matched against them directly. Inner maps go from a fixed
        /// Dutch key to the displayed text. The "nl" map is the fallback for T, so a key present
        /// there always yields some text even if another table lacks it. Entries "updateKnop" and
        /// "updateKlaar" are composite-format templates with a {0} slot that a caller must fill.
        /// readonly fixes only the outer reference; the dictionaries themselves can still be
        /// changed at run time.
        /// </summary>
        static readonly Dictionary<string, Dictionary<string, string>> Woorden =
            new Dictionary<string, Dictionary<string, string>>
            {
                ["nl"] = new Dictionary<string, string>
                {
                    ["naam"] = "Leerkracht Tools", ["aanwijzen"] = "Aanwijzen", ["pen"] = "Pen", ["markeer"] = "Markeer",
                    ["gum"] = "Gum", ["kleur"] = "Kleur", ["terug"] = "Terug", ["opnieuw"] = "Opnieuw", ["wis"] = "Alles weg",
                    ["gereedschap"] = "Gereedschap", ["knip"] = "Knip", ["knipVrij"] = "Vrij knippen",
                    ["digibord"] = "Digibord", ["verberg"] = "Verberg", ["balkTerug"] = "Balk terug (Ctrl+Alt+B)",
                    ["verslepen"] = "Versleep de balk", ["toon"] = "Balk tonen",
                    ["inloggen"] = "Inloggen", ["afsluiten"] = "Afsluiten",
                    ["updateKnop"] = "Bijwerken naar {0} en herstarten", ["updateZoek"] = "Zoek naar updates",
                    ["updateKlaar"] = "Versie {0} staat klaar. Hij gaat erin bij afsluiten, of nu via het menu.",
                    ["updateGeen"] = "Je hebt de nieuwste versie.",
                    ["updateMislukt"] = "Bijwerken lukte niet. Probeer het later nog eens.",
                    ["metWindows"] = "Starten met Windows",
                    ["omcirkeld"] = "Wat doe je ermee?", ["aanwijzing"] = "Aanwijzing voor de klas",
                    ["aanwijzingVoorbeeld"] = "Bijvoorbeeld: wat zie je hier?", ["klas"] = "Klas",
                    ["alsWisbordje"] = "Stuur als opgave · wisbordje", ["alsWisbordjeUitleg"] = "Elk scherm krijgt dit stuk; zij schrijven erop",
                    ["laatZien"] = "Laat zien op hun scherm", ["laatZienUitleg"] = "Alleen kijken, zolang jij deelt",
                    ["alsVraag"] = "Stuur als vraag", ["alsVraagUitleg"] = "Zij typen hun antwoord; jij ziet wie wat antwoordde",
                    ["vraagTypen"] = "Antwoord typen", ["vraagGetal"] = "Een getal",
                    ["antwoordOptioneel"] = "Het goede antwoord (niet verplicht, dan kijkt het bord na)",
                    ["stuurVraag"] = "Stuur de vraag", ["kopieer"] = "Kopieer naar het klembord",
                    ["annuleer"] = "Annuleren", ["sturen"] = "Bezig met sturen…", ["nietGelukt"] = "Dat lukte niet. Probeer het nog eens.",
                    ["staatOpScherm"] = "Staat op hun scherm", ["staatAlsWisbordje"] = "Staat als wisbordje klaar",
                    ["staatAlsVraag"] = "Staat als vraag klaar", ["gekopieerd"] = "Gekopieerd",
                    ["nietIngelogd"] = "Log eerst in als leerkracht, dan gaat het naar je klas.",
                    ["geenKlas"] = "Je hebt nog geen klas. Maak er een op de site.",
                    ["laden"] = "Even kijken welke klassen je hebt…",
                    ["loginKop"] = "Inloggen met je telefoon", ["loginUitleg"] = "Scan de code met je telefoon en zeg ja. Dan ben je hier ingelogd.",
                    ["loginHier"] = "Liever op deze computer inloggen", ["ingelogd"] = "Je bent ingelogd",
                    ["geenWebView"] = "Voor de site is Microsoft Edge WebView2 nodig. Die zit in Windows 10 en 11; vraag anders je ICT'er.",
                    ["startMislukt"] = "Leerkracht Tools kon niet starten. In het logboek staat waarom.",
                    ["knipUitleg"] = "Trek een kader om wat je wilt knippen. Esc om te stoppen.",
                    ["lassoUitleg"] = "Trek een lijn om wat je wilt knippen. Esc om te stoppen.",
                    ["sneltoets"] = "Ctrl+Alt+B zet de balk weg en terug",
                },
                ["en"] = new Dictionary<string, string>
                {
                    ["naam"] = "Teacher Companion", ["aanwijzen"] = "Point", ["pen"] = "Pen", ["markeer"] = "Highlight",
                    ["gum"] = "Eraser", ["kleur"] = "Colour", ["terug"] = "Undo", ["opnieuw"] = "Redo", ["wis"] = "Clear all",
                    ["gereedschap"] = "Tools", ["knip"] = "Clip", ["knipVrij"] = "Freehand",
                    ["digibord"] = "Board", ["verberg"] = "Hide", ["balkTerug"] = "Show the toolbar (Ctrl+Alt+B)",
                    ["verslepen"] = "Drag the toolbar", ["toon"] = "Show toolbar",
                    ["inloggen"] = "Log in", ["afsluiten"] = "Quit",
                    ["updateKnop"] = "Update to {0} and restart", ["updateZoek"] = "Check for updates",
                    ["updateKlaar"] = "Version {0} is ready. It installs when you quit, or now from the menu.",
                    ["updateGeen"] = "You have the latest version.",
                    ["updateMislukt"] = "Updating failed. Please try again later.",
                    ["metWindows"] = "Start with Windows",
                    ["omcirkeld"] = "What do you want to do with it?", ["aanwijzing"] = "Instruction for the class",
                    ["aanwijzingVoorbeeld"] = "For example: what do you see here?", ["klas"] = "Class",
                    ["alsWisbordje"] = "Send as a task · whiteboard", ["alsWisbordjeUitleg"] = "Every screen gets this clip; they write on it",
                    ["laatZien"] = "Show on their screens", ["laatZienUitleg"] = "Just to look at, while you share",
                    ["alsVraag"] = "Send as a question", ["alsVraagUitleg"] = "They type their answer; you see who answered what",
                    ["vraagTypen"] = "Type an answer", ["vraagGetal"] = "A number",
                    ["antwoordOptioneel"] = "The right answer (optional; then the board checks it)",
                    ["stuurVraag"] = "Send the question", ["kopieer"] = "Copy to clipboard",
                    ["annuleer"] = "Cancel", ["sturen"] = "Sending…", ["nietGelukt"] = "That did not work. Please try again.",
                    ["staatOpScherm"] = "It is on their screens", ["staatAlsWisbordje"] = "Ready as a whiteboard task",
                    ["staatAlsVraag"] = "The question is ready", ["gekopieerd"] = "Copied",
                    ["nietIngelogd"] = "Log in as a teacher first, then it goes to your class.",
                    ["geenKlas"] = "You do not have a class yet. Create one on the site.",
                    ["laden"] = "Checking your classes…",
                    ["loginKop"] = "Log in with your phone", ["loginUitleg"] = "Scan the code with your phone and say yes. Then you are logged in here.",
                    ["loginHier"] = "Log in on this computer instead", ["ingelogd"] = "You are logged in",
                    ["geenWebView"] = "The site needs Microsoft Edge WebView2. It comes with Windows 10 and 11; otherwise ask your IT team.",
                    ["startMislukt"] = "Teacher Companion could not start. The log says why.",
                    ["knipUitleg"] = "Drag a box around what you want to clip. Esc to stop.",
                    ["lassoUitleg"] = "Draw a line around what you want to clip. Esc to stop.",
                    ["sneltoets"] = "Ctrl+Alt+B hides and shows the toolbar",
                },
                ["de"] = new Dictionary<string, string>
                {
                    ["naam"] = "Lehrerbegleiter", ["aanwijzen"] = "Zeigen", ["pen"] = "Stift", ["markeer"] = "Marker",
                    ["gum"] = "Radierer", ["kleur"] = "Farbe", ["terug"] = "Zurück", ["opnieuw"] = "Wiederholen", ["wis"] = "Alles weg",
                    ["gereedschap"] = "Werkzeuge", ["knip"] = "Ausschneiden", ["knipVrij"] = "Freihand",
                    ["digibord"] = "Tafel", ["verberg"] = "Ausblenden", ["balkTerug"] = "Leiste zeigen (Strg+Alt+B)",
                    ["verslepen"] = "Leiste verschieben", ["toon"] = "Leiste zeigen",
                    ["inloggen"] = "Anmelden", ["afsluiten"] = "Beenden",
                    ["updateKnop"] = "Auf {0} aktualisieren und neu starten", ["updateZoek"] = "Nach Updates suchen",
                    ["updateKlaar"] = "Version {0} ist bereit. Sie wird beim Beenden installiert, oder jetzt über das Menü.",
                    ["updateGeen"] = "Du hast die neueste Version.",
                    ["updateMislukt"] = "Aktualisieren hat nicht geklappt. Versuch es später noch einmal.",
                    ["metWindows"] = "Mit Windows starten",
                    ["omcirkeld"] = "Was machst du damit?", ["aanwijzing"] = "Hinweis für die Klasse",
                    ["aanwijzingVoorbeeld"] = "Zum Beispiel: Was siehst du hier?", ["klas"] = "Klasse",
                    ["alsWisbordje"] = "Als Aufgabe senden · Tafel", ["alsWisbordjeUitleg"] = "Jeder Bildschirm bekommt dieses Stück; sie schreiben darauf",
                    ["laatZien"] = "Auf ihren Bildschirmen zeigen", ["laatZienUitleg"] = "Nur anschauen, solange du teilst",
                    ["alsVraag"] = "Als Frage senden", ["alsVraagUitleg"] = "Sie tippen ihre Antwort; du siehst, wer was geantwortet hat",
                    ["vraagTypen"] = "Antwort tippen", ["vraagGetal"] = "Eine Zahl",
                    ["antwoordOptioneel"] = "Die richtige Antwort (freiwillig, dann prüft die Tafel)",
                    ["stuurVraag"] = "Frage senden", ["kopieer"] = "In die Zwischenablage",
                    ["annuleer"] = "Abbrechen", ["sturen"] = "Wird gesendet…", ["nietGelukt"] = "Das hat nicht geklappt. Versuch es noch einmal.",
                    ["staatOpScherm"] = "Steht auf ihren Bildschirmen", ["staatAlsWisbordje"] = "Als Tafelaufgabe bereit",
                    ["staatAlsVraag"] = "Die Frage ist bereit", ["gekopieerd"] = "Kopiert",
                    ["nietIngelogd"] = "Melde dich zuerst als Lehrkraft an, dann geht es an deine Klasse.",
                    ["geenKlas"] = "Du hast noch keine Klasse. Lege eine auf der Website an.",
                    ["laden"] = "Deine Klassen werden geladen…",
                    ["loginKop"] = "Mit dem Handy anmelden", ["loginUitleg"] = "Scanne den Code mit deinem Handy und bestätige. Dann bist du hier angemeldet.",
                    ["loginHier"] = "Lieber an diesem Computer anmelden", ["ingelogd"] = "Du bist angemeldet",
                    ["geenWebView"] = "Die Website braucht Microsoft Edge WebView2. Es ist in Windows 10 und 11 enthalten; frag sonst deine IT.",
                    ["startMislukt"] = "Lehrerbegleiter konnte nicht starten. Im Protokoll steht, warum.",
                    ["knipUitleg"] = "Zieh einen Rahmen um das, was du ausschneiden willst. Esc zum Beenden.",
                    ["lassoUitleg"] = "Zieh eine Linie um das, was du ausschneiden willst. Esc zum Beenden.",
                    ["sneltoets"] = "Strg+Alt+B blendet die Leiste aus und ein",
                },
                ["fr"] = new Dictionary<string, string>
                {
                    ["naam"] = "Compagnon de l'enseignant", ["aanwijzen"] = "Pointer", ["pen"] = "Stylo", ["markeer"] = "Surligner",
                    ["gum"] = "Gomme", ["kleur"] = "Couleur", ["terug"] = "Annuler", ["opnieuw"] = "Rétablir", ["wis"] = "Tout effacer",
                    ["gereedschap"] = "Outils", ["knip"] = "Découper", ["knipVrij"] = "À main levée",
                    ["digibord"] = "Tableau", ["verberg"] = "Masquer", ["balkTerug"] = "Afficher la barre (Ctrl+Alt+B)",
                    ["verslepen"] = "Déplacer la barre", ["toon"] = "Afficher la barre",
                    ["inloggen"] = "Se connecter", ["afsluiten"] = "Quitter",
                    ["updateKnop"] = "Mettre à jour vers {0} et redémarrer", ["updateZoek"] = "Rechercher des mises à jour",
                    ["updateKlaar"] = "La version {0} est prête. Elle s’installe à la fermeture, ou maintenant via le menu.",
                    ["updateGeen"] = "Tu as la dernière version.",
                    ["updateMislukt"] = "La mise à jour a échoué. Réessaie plus tard.",
                    ["metWindows"] = "Démarrer avec Windows",
                    ["omcirkeld"] = "Qu'en fais-tu ?", ["aanwijzing"] = "Consigne pour la classe",
                    ["aanwijzingVoorbeeld"] = "Par exemple : que vois-tu ici ?", ["klas"] = "Classe",
                    ["alsWisbordje"] = "Envoyer comme exercice · ardoise", ["alsWisbordjeUitleg"] = "Chaque écran reçoit ce morceau ; ils écrivent dessus",
                    ["laatZien"] = "Montrer sur leurs écrans", ["laatZienUitleg"] = "Seulement regarder, pendant que tu partages",
                    ["alsVraag"] = "Envoyer comme question", ["alsVraagUitleg"] = "Ils tapent leur réponse ; tu vois qui a répondu quoi",
                    ["vraagTypen"] = "Taper une réponse", ["vraagGetal"] = "Un nombre",
                    ["antwoordOptioneel"] = "La bonne réponse (facultatif ; le tableau corrige alors)",
                    ["stuurVraag"] = "Envoyer la question", ["kopieer"] = "Copier dans le presse-papiers",
                    ["annuleer"] = "Annuler", ["sturen"] = "Envoi en cours…", ["nietGelukt"] = "Cela n'a pas marché. Réessaie.",
                    ["staatOpScherm"] = "C'est sur leurs écrans", ["staatAlsWisbordje"] = "Prêt comme ardoise",
                    ["staatAlsVraag"] = "La question est prête", ["gekopieerd"] = "Copié",
                    ["nietIngelogd"] = "Connecte-toi d'abord comme enseignant, puis cela part vers ta classe.",
                    ["geenKlas"] = "Tu n'as pas encore de classe. Crée-en une sur le site.",
                    ["laden"] = "Recherche de tes classes…",
                    ["loginKop"] = "Se connecter avec ton téléphone", ["loginUitleg"] = "Scanne le code avec ton téléphone et dis oui. Tu es alors connecté ici.",
                    ["loginHier"] = "Plutôt se connecter sur cet ordinateur", ["ingelogd"] = "Tu es connecté",
                    ["geenWebView"] = "Le site a besoin de Microsoft Edge WebView2. Il est inclus dans Windows 10 et 11 ; sinon demande à ton service informatique.",
                    ["startMislukt"] = "Le compagnon n'a pas pu démarrer. Le journal dit pourquoi.",
                    ["knipUitleg"] = "Trace un cadre autour de ce que tu veux découper. Échap pour arrêter.",
                    ["lassoUitleg"] = "Trace une ligne autour de ce que tu veux découper. Échap pour arrêter.",
                    ["sneltoets"] = "Ctrl+Alt+B masque et affiche la barre",
                },
                ["es"] = new Dictionary<string, string>
                {
                    ["naam"] = "Compañero docente", ["aanwijzen"] = "Señalar", ["pen"] = "Lápiz", ["markeer"] = "Resaltar",
                    ["gum"] = "Borrador", ["kleur"] = "Color", ["terug"] = "Deshacer", ["opnieuw"] = "Rehacer", ["wis"] = "Borrar todo",
                    ["gereedschap"] = "Herramientas", ["knip"] = "Recortar", ["knipVrij"] = "A mano alzada",
                    ["digibord"] = "Pizarra", ["verberg"] = "Ocultar", ["balkTerug"] = "Mostrar la barra (Ctrl+Alt+B)",
                    ["verslepen"] = "Mover la barra", ["toon"] = "Mostrar la barra",
                    ["inloggen"] = "Iniciar sesión", ["afsluiten"] = "Salir",
                    ["updateKnop"] = "Actualizar a {0} y reiniciar", ["updateZoek"] = "Buscar actualizaciones",
                    ["updateKlaar"] = "La versión {0} está lista. Se instala al salir, o ahora desde el menú.",
                    ["updateGeen"] = "Tienes la última versión.",
                    ["updateMislukt"] = "No se pudo actualizar. Inténtalo más tarde.",
                    ["metWindows"] = "Iniciar con Windows",
                    ["omcirkeld"] = "¿Qué haces con esto?", ["aanwijzing"] = "Indicación para la clase",
                    ["aanwijzingVoorbeeld"] = "Por ejemplo: ¿qué ves aquí?", ["klas"] = "Clase",
                    ["alsWisbordje"] = "Enviar como tarea · pizarra", ["alsWisbordjeUitleg"] = "Cada pantalla recibe este recorte; escriben encima",
                    ["laatZien"] = "Mostrar en sus pantallas", ["laatZienUitleg"] = "Solo para mirar, mientras compartes",
                    ["alsVraag"] = "Enviar como pregunta", ["alsVraagUitleg"] = "Escriben su respuesta; tú ves quién respondió qué",
                    ["vraagTypen"] = "Escribir la respuesta", ["vraagGetal"] = "Un número",
                    ["antwoordOptioneel"] = "La respuesta correcta (opcional; así la pizarra corrige)",
                    ["stuurVraag"] = "Enviar la pregunta", ["kopieer"] = "Copiar al portapapeles",
                    ["annuleer"] = "Cancelar", ["sturen"] = "Enviando…", ["nietGelukt"] = "No ha funcionado. Inténtalo de nuevo.",
                    ["staatOpScherm"] = "Está en sus pantallas", ["staatAlsWisbordje"] = "Lista como pizarra",
                    ["staatAlsVraag"] = "La pregunta está lista", ["gekopieerd"] = "Copiado",
                    ["nietIngelogd"] = "Inicia sesión primero como docente; luego va a tu clase.",
                    ["geenKlas"] = "Aún no tienes clase. Crea una en la web.",
                    ["laden"] = "Buscando tus clases…",
                    ["loginKop"] = "Iniciar sesión con tu móvil", ["loginUitleg"] = "Escanea el código con tu móvil y di que sí. Así inicias sesión aquí.",
                    ["loginHier"] = "Prefiero iniciar sesión en este ordenador", ["ingelogd"] = "Has iniciado sesión",
                    ["geenWebView"] = "La web necesita Microsoft Edge WebView2. Viene con Windows 10 y 11; si no, pregunta a tu equipo de TI.",
                    ["startMislukt"] = "El compañero no pudo iniciarse. El registro dice por qué.",
                    ["knipUitleg"] = "Dibuja un marco alrededor de lo que quieres recortar. Esc para parar.",
                    ["lassoUitleg"] = "Dibuja una línea alrededor de lo que quieres recortar. Esc para parar.",
                    ["sneltoets"] = "Ctrl+Alt+B oculta y muestra la barra",
                },
            };

        /// <summary>
        /// Code is worked out once, when the class is first used. Changing the "taal" setting later
        /// has no effect until the program starts again. Site, in contrast, reads its setting on
        /// every call. It stands below Woorden because static fields are set in order, and Kies
        /// reads Woorden.
        /// </summary>
        public static string Code { get; } = Kies();
    }
}
