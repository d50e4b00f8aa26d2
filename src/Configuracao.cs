/*
 * Reads and writes PersistenceV4.ini, a flat key = value settings file in the scripts folder
 * beside the application base directory. It holds key bindings, controller buttons, persistence
 * limits, feedback options, log level and language. Carregar writes a default file if none exists;
 * otherwise it walks every line and assigns each recognised key to its public field. On every path
 * it ends by passing Idioma to Localizacao.DefinirDoConfig, so the text language follows the file.
 * Salvar writes the current field values back in the same layout, and SalvarPadrao writes a fixed
 * default text.
 */
using System;
using System.Globalization;
using System.IO;
using GTA;
using GTA.Math;
using GTA.Native;
using LemonUI;
using System.Windows.Forms;

namespace VehiclePersistence
{
    public class Configuracao
    {
        /// <summary>
        /// The path is rebuilt on each access from the application base directory, so every read
        /// and write goes to the same scripts folder.
        /// </summary>
        private string CaminhoConfig
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts", "PersistenceV4.ini");
            }
        }

        /// <summary>
        /// TeclaTravar and TeclaMenu both default to L; nothing in this class checks bindings for
        /// clashes.
        /// </summary>
        public Keys TeclaTravar = Keys.L;
        public Keys TeclaConvocar = Keys.K;
        public Keys TeclaMenu = Keys.L;
        public GTA.Control BotaoControleTravar = GTA.Control.FrontendRight;
        public GTA.Control BotaoControleModificadorMenu = GTA.Control.FrontendRb;
        public GTA.Control BotaoControleAcaoMenu = GTA.Control.FrontendX;

        /// <summary>
        /// The numeric fields get no range checks here, so whatever the file holds, including zero
        /// or negatives, reaches the callers.
        /// </summary>
        public int MaxVeiculos = 150;
        public float DistanciaDestravar = 15.0f;
        public float DistanciaStreaming = 150.0f;
        public bool MostrarBlips = true;
        public bool UsarCorPersonagem = true;
        public bool PiscarLuzesAoTravar = true;
        public int ContagemPiscadasLuz = 2;
        public int DuracaoBuzinaMs = 200;
        public int SegundosRecargaTrava = 3;
        public int IntervaloSegundosSalvamentoAuto = 60;
        public string NivelLog = "Info";

        public bool HabilitarAnimeChaveiro = true;
        public bool HabilitarSomChirp = true;
        public bool HabilitarRecursosAvancados = true;

        // Idioma do menu e das notificacoes ("pt" ou "en").
        public string Idioma = "pt";

        public void Carregar()
        {
            try
            {
                if (!File.Exists(CaminhoConfig))
                {
                    SalvarPadrao();
                    Localizacao.DefinirDoConfig(Idioma);
                    return;
                }

                // The whole file is read at once; a read error jumps to the catch below.
                string[] linhas = File.ReadAllLines(CaminhoConfig);
                foreach (string linha in linhas)
                {
                    // Blank lines, ';' comment lines and '[' section headers are skipped, so the
                    // section names in the file have no effect on how keys are matched.
                    string l = linha.Trim();
                    if (string.IsNullOrEmpty(l) || l.StartsWith(";") || l.StartsWith("[")) continue;

                    int indexOfEqual = l.IndexOf('=');
                    // A line with no '=' gives -1 and a line starting with '=' gives 0; both are
                    // skipped. For "MaxVehicles = 200" the index is 12, giving key "MaxVehicles"
                    // and value "200". Any later '=' stays part of the value.
                    if (indexOfEqual <= 0) continue;

                    string chave = l.Substring(0, indexOfEqual).Trim();
                    string valor = l.Substring(indexOfEqual + 1).Trim();

                    // Keys are matched case-sensitively and unknown keys are ignored; if a key
                    // appears twice, the later line wins.
                    switch (chave)
                    {
                        case "LockKey": TentarParseTecla(valor, ref TeclaTravar); break;
                        case "SummonKey": TentarParseTecla(valor, ref TeclaConvocar); break;
                        case "MenuKey": TentarParseTecla(valor, ref TeclaMenu); break;
                        case "ControllerLockButton": TentarParseControle(valor, ref BotaoControleTravar); break;
                        case "ControllerMenuModifier": TentarParseControle(valor, ref BotaoControleModificadorMenu); break;
                        case "ControllerMenuAction": TentarParseControle(valor, ref BotaoControleAcaoMenu); break;
                        // int.TryParse sets its out field to 0 when parsing fails, so a bad value
                        // such as "abc" sets MaxVeiculos to 0 rather than keeping 150. The bool
                        // cases below likewise fall to false. The enum helpers, by contrast, keep
                        // the previous value.
                        case "MaxVehicles": int.TryParse(valor, out MaxVeiculos); break;
                        // Invariant culture makes "15.0" parse the same on any system locale;
                        // AllowThousands also accepts "1,500" as 1500.
                        case "UnlockDistance": float.TryParse(valor, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out DistanciaDestravar); break;
                        case "StreamDistance": float.TryParse(valor, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out DistanciaStreaming); break;
                        case "AutosaveIntervalSeconds": int.TryParse(valor, out IntervaloSegundosSalvamentoAuto); break;
                        case "ShowBlips": bool.TryParse(valor, out MostrarBlips); break;
                        case "UsePlayerColor": bool.TryParse(valor, out UsarCorPersonagem); break;
                        case "FlashLightsOnLock": bool.TryParse(valor, out PiscarLuzesAoTravar); break;
                        case "LightFlashCount": int.TryParse(valor, out ContagemPiscadasLuz); break;
                        case "HornLengthMs": int.TryParse(valor, out DuracaoBuzinaMs); break;
                        case "LockCooldownSeconds": int.TryParse(valor, out SegundosRecargaTrava); break;
                        case "LogLevel": NivelLog = valor; break;
                        case "EnableKeyFobAnimation": bool.TryParse(valor, out HabilitarAnimeChaveiro); break;
                        case "EnableChirpSound": bool.TryParse(valor, out HabilitarSomChirp); break;
                        case "EnableAdvancedFeatures": bool.TryParse(valor, out HabilitarRecursosAvancados); break;
                        case "Language": Idioma = valor; break;
                    }
                }
                Localizacao.DefinirDoConfig(Idioma);
            }
            catch (Exception ex)
            {
                // Fields parsed before the failure keep their new values. SalvarPadrao then
                // replaces the file on disk with defaults, so the next load starts from the
                // defaults.
                Notificacao.PostarTicker("[Config] Erro: " + ex.Message, true);
                SalvarPadrao();
                Localizacao.DefinirDoConfig(Idioma);
            }
        }

        /// <summary>
        /// Any exception, including a failed directory creation or write, is swallowed, and the
        /// caller gets no signal.
        /// </summary>
        public void Salvar()
        {
            try
            {
                string dir = Path.GetDirectoryName(CaminhoConfig);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                // The placeholder numbers must match the order of the argument list below.
                // Invariant culture writes floats with '.', which Carregar's invariant parse reads
                // back; enums are written by name and bools as True/False, which the parsers
                // accept.
                string conteudo = string.Format(CultureInfo.InvariantCulture,
@"; ==============================================
; Configuração PersistenceV4 GTA V
; ==============================================
; Veículos salvos são armazenados em scripts/PersistV4 como arquivos JSON.
; ==============================================

[Teclas]
LockKey = {0}
SummonKey = {1}
MenuKey = {2}
ControllerLockButton = {3}
ControllerMenuModifier = {4}
ControllerMenuAction = {5}

[Persistência]
MaxVehicles = {6}
UnlockDistance = {7}
StreamDistance = {8}

[Salvamento Automático]
AutosaveIntervalSeconds = {9}

[Blips]
ShowBlips = {10}
UsePlayerColor = {11}

[Feedback]
FlashLightsOnLock = {12}
LightFlashCount = {13}
HornLengthMs = {14}
LockCooldownSeconds = {15}
EnableKeyFobAnimation = {16}
EnableChirpSound = {17}

[Recursos Avançados]
EnableAdvancedFeatures = {18}

[Idioma]
Language = {19}

[Depuração]
LogLevel = {20}
",
                TeclaTravar, TeclaConvocar, TeclaMenu, BotaoControleTravar, BotaoControleModificadorMenu, BotaoControleAcaoMenu,
                MaxVeiculos, DistanciaDestravar, DistanciaStreaming,
                IntervaloSegundosSalvamentoAuto,
                MostrarBlips, UsarCorPersonagem,
                PiscarLuzesAoTravar, ContagemPiscadasLuz, DuracaoBuzinaMs, SegundosRecargaTrava,
                HabilitarAnimeChaveiro, HabilitarSomChirp, HabilitarRecursosAvancados,
                Idioma,
                NivelLog);

                File.WriteAllText(CaminhoConfig, conteudo);
            }
            catch { }
        }

        /// <summary>
        /// Enum.TryParse is case-insensitive here, so "frontendright" works; on failure the field
        /// keeps its current value.
        /// </summary>
        private void TentarParseControle(string valor, ref GTA.Control campo)
        {
            if (Enum.TryParse<GTA.Control>(valor, true, out var controle)) campo = controle;
        }

        private void TentarParseTecla(string valor, ref Keys campo)
        {
            if (Enum.TryParse<Keys>(valor, true, out var tecla)) campo = tecla;
        }

        /// <summary>
        /// This text is a literal and does not read the fields, so its values have to be kept in
        /// step with the field initialisers by hand.
        /// </summary>
        private void SalvarPadrao()
        {
            try
            {
                string dir = Path.GetDirectoryName(CaminhoConfig);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                string conteudo = @"; ==============================================
; Configuração PersistenceV4 GTA V
; ==============================================
; Veículos salvos são armazenados em scripts/PersistV4 como arquivos JSON.
; ==============================================

[Teclas]
LockKey = L
SummonKey = K
MenuKey = L
ControllerLockButton = FrontendRight
ControllerMenuModifier = FrontendRb
ControllerMenuAction = FrontendX

[Persistência]
MaxVehicles = 150
UnlockDistance = 15.0
StreamDistance = 150.0

[Salvamento Automático]
AutosaveIntervalSeconds = 60

[Blips]
ShowBlips = True
UsePlayerColor = True

[Feedback]
FlashLightsOnLock = True
LightFlashCount = 2
HornLengthMs = 200
LockCooldownSeconds = 3
EnableKeyFobAnimation = True
EnableChirpSound = True

[Recursos Avançados]
EnableAdvancedFeatures = True

[Idioma]
Language = pt

[Depuração]
LogLevel = Info
";
                File.WriteAllText(CaminhoConfig, conteudo);
            }
            catch { }
        }
    }
}
