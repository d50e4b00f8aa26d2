/*
 * Tracks vehicles the player chooses, separately for each playable character. It keeps them locked
 * and persistent in the world, spawns and removes them by distance, and stores them as JSON files
 * under scripts/PersistV4. The constructor loads the config, hooks the Tick, KeyDown and Aborted
 * events, and builds a LemonUI menu. Each tick then detects a character switch, reads controller
 * input, refreshes a distance cache, streams vehicles, drains the save and delete queues, and runs
 * an auto-save and a watchdog. All per-character state is keyed by "Michael", "Franklin", "Trevor"
 * or the fallback "Padrao", and the _rastreados and _ultimaPlacaSalva properties resolve through
 * _chavePersonagemAtual, so changing that key changes which vehicles every method sees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using GTA;
using GTA.Native;
using GTA.UI;
using GTA.Math;
using LemonUI;
using LemonUI.Menus;

namespace VehiclePersistence
{
    public class Persistence4 : Script
    {
        /// <summary>
        /// Set in the constructor so other types can reach the running script; ConfigAtual points
        /// at the same Configuracao object as _config, so changes made here are visible through
        /// both.
        /// </summary>
        public static Persistence4 Instancia;
        public static Configuracao ConfigAtual;
        /// <summary>
        /// Stays null until the first tick calls AlternarPersonagemSeNecessario; while it is null,
        /// every lookup falls back to the "Padrao" key.
        /// </summary>
        private string _chavePersonagemAtual;

        /// <summary>
        /// Root of all saved data, relative to the host process base directory; each character gets
        /// a subfolder built by ObterCaminhoSalvamentoPersonagem.
        /// </summary>
        private string CaminhoRaizSalvamento => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts", "PersistV4");
        private string CaminhoAudio => Path.Combine(CaminhoRaizSalvamento, "audio");

        private Configuracao _config = new Configuracao();

        /// <summary>
        /// Outer key is the character key and inner key is the plate text. Inner dictionaries are
        /// created either lazily by the _rastreados getter or by CarregarPersonagemDoDisco.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, VeiculoRastreado>> _rastreadosPorPersonagem = new Dictionary<string, Dictionary<string, VeiculoRastreado>>();
        
        /// <summary>
        /// Player position at the last distance-cache refresh. AoTick also refreshes whenever the
        /// player has moved more than 10 m from this point, since the squared distance threshold is
        /// 100.
        /// </summary>
        private Vector3 _ultimaPosicaoJogador;
        private int _ultimaAtualizacaoDistancia = 0;
        /// <summary>
        /// Milliseconds of game time. Used both as the cache refresh period and as the lifetime of
        /// the key fob prop in ReproduzirAnimacaoChaveiro.
        /// </summary>
        private const int INTERVALO_ATUALIZACAO_DISTANCIA = 1200;
        /// <summary>
        /// Declaration order sets the filter: Debug &lt; Info &lt; Warning &lt; Error, and Log
        /// compares enum values directly.
        /// </summary>
        private enum SeveridadeLog { Debug, Info, Warning, Error }
        private SeveridadeLog _severidadeLog = SeveridadeLog.Info;
        private void CarregarSeveridadeLog()
        {
            // Parsing ignores case, so "warning" and "Warning" both work; any unparseable value
            // falls back to Info.
            if (!Enum.TryParse(_config.NivelLog, true, out SeveridadeLog parsed)) parsed = SeveridadeLog.Info;
            _severidadeLog = parsed;
        }
        private void Log(SeveridadeLog nivel, string mensagem)
        {
            // With the level at Warning, for example, Debug and Info messages return here and only
            // Warning and Error reach the ticker; Error messages are posted flagged as errors.
            if (nivel < _severidadeLog) return;
            Notificacao.PostarTicker(mensagem, nivel == SeveridadeLog.Error);
        }
        /// <summary>
        /// Last-saved plate per character key. It is read and written for the current character
        /// through the _ultimaPlacaSalva property and persisted in each folder's _metadata.json.
        /// </summary>
        private readonly Dictionary<string, string> _ultimaPlacaSalvaPorPersonagem = new Dictionary<string, string>();
        
        private static readonly Random _randomPlaca = new Random();
        /// <summary>
        /// Keyed by model hash and only consulted by GarantirModKitComCache; static, so entries
        /// outlive any single vehicle.
        /// </summary>
        private static readonly Dictionary<int, bool> _cacheModKit = new Dictionary<int, bool>();

        /// <summary>
        /// Plate to distance from the player, rebuilt by AtualizarCacheDistancias.
        /// ProcessarStreaming treats a missing entry as distance 0.
        /// </summary>
        private readonly Dictionary<string, float> _cacheDistancias = new Dictionary<string, float>();
        /// <summary>
        /// Plates whose distance at the last refresh was within the streaming radius;
        /// ProcessarStreaming spawns from this list.
        /// </summary>
        private readonly List<string> _veiculosProximos = new List<string>();
        
        /// <summary>
        /// Both queues are drained by ProcessarFilas, which AoTick runs at most once per 1000 ms
        /// and which handles at most three entries of each kind per run.
        /// </summary>
        private readonly Queue<OperacaoSalvar> _filaSalvar = new Queue<OperacaoSalvar>();
        private readonly Queue<OperacaoDeletar> _filaDeletar = new Queue<OperacaoDeletar>();
        private int _ultimoProcessamentoFila = 0;

        /// <summary>
        /// Attached key fob prop, the weapon to restore afterwards, and the game time after which
        /// AoTick calls LimparChaveiro; WeaponHash.Unarmed means no weapon is stored.
        /// </summary>
        private Prop _chaveiroAtivo;
        private WeaponHash _hashArmaArmazenada = WeaponHash.Unarmed;
        private int _tempoDeletarChaveiro;

        /// <summary>
        /// Updated only on enter and exit transitions in AoTick, so it holds the vehicle entered
        /// most recently until the player steps out.
        /// </summary>
        private Vehicle _veiculoAtual;
        private bool _estavaNoVeiculo;
        private DateTime _ultimoSalvamentoAuto = DateTime.Now;
        /// <summary>
        /// Counts ticks; ExecutarVigia runs once every 120 ticks and the counter then resets to
        /// zero.
        /// </summary>
        private int _contadorVigia;
        private const int IntervaloVigiaTicks = 120;

        private string _textoDicaTrava = "L";
        /// <summary>
        /// 36 symbols over 8 positions gives 36^8 = 2,821,109,907,456 possible generated plates.
        /// </summary>
        private const string CaracteresPlaca = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private const int TamanhoPlaca = 8;

        /// <summary>
        /// Only one of the three menus is visible at a time, and Nenhum means all are hidden.
        /// </summary>
        private enum EstadoMenu { Nenhum, Principal, Veiculos, Remover }

        private EstadoMenu _menuAtivo = EstadoMenu.Nenhum;
        /// <summary>
        /// True while DefinirMenuAtivo toggles Visible, so the Closed handlers ignore closes caused
        /// by the script itself and only react to the player backing out.
        /// </summary>
        private bool _suprimirFechamento;

        /// <summary>
        /// Each menu must be added to this pool, and AoTick must call Process every tick, for the
        /// menus to be drawn and take input.
        /// </summary>
        private readonly ObjectPool _pool = new ObjectPool();
        private readonly NativeMenu _menu = new NativeMenu("Persistence V4", "Menu Principal");
        private readonly NativeMenu _subVeiculos = new NativeMenu("Veículos Salvos", "Selecione para convocar");
        private readonly NativeMenu _subRemover = new NativeMenu("Remover Veículo", "Selecione para remover");

        /// <summary>
        /// Items are kept as fields so AtualizarTextosMenu and AtualizarItemPersonagem can retitle
        /// them after a language or character change.
        /// </summary>
        private NativeItem _itemPersonagem;
        private NativeItem _itemIdioma;
        private NativeItem _itemSalvarTravar;
        private NativeItem _itemConvocarUltimo;
        private NativeSubmenuItem _subItemVeiculos;
        private NativeSubmenuItem _subItemRemover;
        private NativeItem _itemRecarregar;
        private NativeItem _itemStatus;

        public Persistence4()
        {
            try
            {
                Instancia = this;
                ConfigAtual = _config;
                // Loading must come before CarregarSeveridadeLog and the hint text below, because
                // both read values from the loaded config.
                _config.Carregar();
                CarregarSeveridadeLog();
                _textoDicaTrava = Localizacao.T("dica_tecla", _config.TeclaTravar);
                _ultimoSalvamentoAuto = DateTime.Now;

                // Handlers are attached inside the try block, so a failure earlier in the
                // constructor leaves the script without a tick loop and only posts the error
                // ticker.
                Tick += AoTick;
                KeyDown += AoTeclaPressionada;
                Aborted += AoAbortar;

                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(CaminhoRaizSalvamento);
                Directory.CreateDirectory(CaminhoAudio);

                // ConstruirMenu assigns _itemPersonagem, which AtualizarItemPersonagem needs;
                // before that assignment it returns without updating anything.
                ConstruirMenu();
                _pool.Add(_menu);
                _pool.Add(_subVeiculos);
                _pool.Add(_subRemover);

                // No character has been detected yet, so the item shows the "Padrao" key with zero
                // counts until the first tick.
                AtualizarItemPersonagem();

                Log(SeveridadeLog.Info, Localizacao.T("inicializacao_carregada"));
                Log(SeveridadeLog.Info, Localizacao.T("inicializacao_dica_travar"));
                Log(SeveridadeLog.Info, Localizacao.T("inicializacao_dica_menu"));
            }
            catch (Exception ex)
            {
                Notificacao.PostarTicker("[Construtor] Erro: " + ex.Message, true);
            }
        }

        /// <summary>
        /// The first call for a model installs the mod kit on the given vehicle and caches true;
        /// later calls for any vehicle of that model return immediately without touching it. It
        /// never returns false, and if InstallModKit throws, nothing is cached and the exception
        /// propagates.
        /// </summary>
        public bool GarantirModKitComCache(Vehicle veiculo)
        {
            int hash = veiculo.Model.Hash;
            if (_cacheModKit.TryGetValue(hash, out bool instalado)) return instalado;
            veiculo.Mods.InstallModKit();
            instalado = true;
            _cacheModKit[hash] = instalado;
            return instalado;
        }

        /// <summary>
        /// Builds the main menu and wires both submenus. Each submenu's Activated handler rebuilds
        /// its item list before showing it, so it reflects _rastreados at the moment it is opened.
        /// </summary>
        private void ConstruirMenu()
        {
            _itemPersonagem = new NativeItem("Personagem: Desconhecido", "Personagem ativo no momento");
            // Disabled so the item acts as a label showing the current character and vehicle
            // counts.
            _itemPersonagem.Enabled = false;
            _menu.Add(_itemPersonagem);

            _itemSalvarTravar = new NativeItem(Localizacao.T("item_travar_titulo"), Localizacao.T("item_travar_desc"));
            _itemSalvarTravar.Activated += (s, e) => AlternarTravaProximo();
            _menu.Add(_itemSalvarTravar);

            _itemConvocarUltimo = new NativeItem(Localizacao.T("item_convocar_titulo"), Localizacao.T("item_convocar_desc"));
            _itemConvocarUltimo.Activated += (s, e) => ConvocarUltimoSalvo();
            _menu.Add(_itemConvocarUltimo);

            _subItemVeiculos = _menu.AddSubMenu(_subVeiculos);
            _subItemVeiculos.Title = Localizacao.T("submenu_veiculos_titulo");
            _subItemVeiculos.Activated += (s, e) =>
            {
                AtualizarMenuListaVeiculos();
                DefinirMenuAtivo(EstadoMenu.Veiculos);
            };
            // Backing out of a submenu returns to the main menu; closes triggered by
            // DefinirMenuAtivo are skipped through _suprimirFechamento.
            _subVeiculos.Closed += (s, e) =>
            {
                if (!_suprimirFechamento) DefinirMenuAtivo(EstadoMenu.Principal);
            };

            _subItemRemover = _menu.AddSubMenu(_subRemover);
            _subItemRemover.Title = Localizacao.T("submenu_remover_titulo");
            _subItemRemover.Activated += (s, e) =>
            {
                AtualizarMenuRemover();
                DefinirMenuAtivo(EstadoMenu.Remover);
            };
            _subRemover.Closed += (s, e) =>
            {
                if (!_suprimirFechamento) DefinirMenuAtivo(EstadoMenu.Principal);
            };
            // Closing the main menu by the player resets the state to Nenhum, so the next toggle
            // opens the main menu again.
            _menu.Closed += (s, e) =>
            {
                if (!_suprimirFechamento) DefinirMenuAtivo(EstadoMenu.Nenhum);
            };

            _itemRecarregar = new NativeItem(Localizacao.T("item_recarregar_titulo"), Localizacao.T("item_recarregar_desc"));
            _itemRecarregar.Activated += (s, e) => RecarregarPersonagemAtualDoDisco();
            _menu.Add(_itemRecarregar);

            _itemStatus = new NativeItem(Localizacao.T("item_status_titulo"), Localizacao.T("item_status_desc"));
            _itemStatus.Activated += (s, e) =>
            {
                // Counts cover only the current character. For example, 5 tracked with 2 spawned
                // and 3 locked reports 5 - 3 = 2 unlocked.
                int spawnados = _rastreados.Count(v => v.Value.EstaSpawnado);
                int trancados = _rastreados.Count(v => v.Value.EstaTravado);
                int destrancados = _rastreados.Count - trancados;
                string nomeAtual = NomePersonagemAmigavel(_chavePersonagemAtual ?? "Padrao");
                Notificacao.PostarTicker(Localizacao.T("relatorio_status", nomeAtual, _rastreados.Count, spawnados, trancados, destrancados), false);
            };
            _menu.Add(_itemStatus);

            _itemIdioma = new NativeItem(Localizacao.T("item_idioma_titulo"), Localizacao.T("item_idioma_desc"));
            _itemIdioma.Activated += (s, e) => AlternarIdioma();
            _menu.Add(_itemIdioma);

            // Replaces the initial titles with localized ones and fills in the character item,
            // which needs all fields created above.
            AtualizarTextosMenu();
        }

        /// <summary>
        /// Switches between Brazilian Portuguese and English only, saves the choice as "pt" or "en"
        /// in the config, and rebuilds every menu text and the lock hint.
        /// </summary>
        private void AlternarIdioma()
        {
            Localizacao.Atual = Localizacao.Atual == Localizacao.Idioma.PortuguesBrasil
                ? Localizacao.Idioma.Ingles
                : Localizacao.Idioma.PortuguesBrasil;
            _config.Idioma = Localizacao.Atual == Localizacao.Idioma.PortuguesBrasil ? "pt" : "en";
            _config.Salvar();
            _textoDicaTrava = Localizacao.T("dica_tecla", _config.TeclaTravar);
            AtualizarTextosMenu();
            Notificacao.PostarTicker(Localizacao.T("item_idioma_atual",
                Localizacao.Atual == Localizacao.Idioma.PortuguesBrasil
                    ? Localizacao.T("idioma_pt")
                    : Localizacao.T("idioma_en")), false);
        }

        /// <summary>
        /// Rereads every localized string. An open vehicle or removal list is rebuilt as well,
        /// because its item labels were built with the previous language.
        /// </summary>
        private void AtualizarTextosMenu()
        {
            _menu.BannerText.Text = Localizacao.T("menu_subtitulo");

            _itemSalvarTravar.Title = Localizacao.T("item_travar_titulo");
            _itemSalvarTravar.Description = Localizacao.T("item_travar_desc");

            _itemConvocarUltimo.Title = Localizacao.T("item_convocar_titulo");
            _itemConvocarUltimo.Description = Localizacao.T("item_convocar_desc");

            _subItemVeiculos.Title = Localizacao.T("submenu_veiculos_titulo");
            _subVeiculos.BannerText.Text = Localizacao.T("submenu_veiculos_titulo");
            _subVeiculos.Name = Localizacao.T("submenu_veiculos_subtitulo");

            _subItemRemover.Title = Localizacao.T("submenu_remover_titulo");
            _subRemover.BannerText.Text = Localizacao.T("submenu_remover_titulo");
            _subRemover.Name = Localizacao.T("submenu_remover_subtitulo");

            _itemRecarregar.Title = Localizacao.T("item_recarregar_titulo");
            _itemRecarregar.Description = Localizacao.T("item_recarregar_desc");

            _itemStatus.Title = Localizacao.T("item_status_titulo");
            _itemStatus.Description = Localizacao.T("item_status_desc");

            string nomeIdioma = Localizacao.Atual == Localizacao.Idioma.PortuguesBrasil
                ? Localizacao.T("idioma_pt") : Localizacao.T("idioma_en");
            _itemIdioma.Title = Localizacao.T("item_idioma_titulo");
            _itemIdioma.Description = Localizacao.T("item_idioma_desc") + " (" + nomeIdioma + ")";

            AtualizarItemPersonagem();
            if (_menuAtivo == EstadoMenu.Veiculos) AtualizarMenuListaVeiculos();
            if (_menuAtivo == EstadoMenu.Remover) AtualizarMenuRemover();
        }

        /// <summary>
        /// Rebuilds the summon list sorted by plate. An empty set shows a single placeholder item
        /// that has no Activated handler.
        /// </summary>
        private void AtualizarMenuListaVeiculos()
        {
            _subVeiculos.Clear();
            if (_rastreados.Count == 0)
            {
                _subVeiculos.Add(new NativeItem(Localizacao.T("nenhum_veiculo_salvo"), Localizacao.T("salve_primeiro")));
                return;
            }
            foreach (var kv in _rastreados.OrderBy(v => v.Key))
            {
                string placa = kv.Key;
                bool spawnado = kv.Value.EstaSpawnado;
                string nome = spawnado ? "[" + Localizacao.T("no_mundo") + "]" : "[" + Localizacao.T("salvo_etiqueta") + "]";
                string desc = spawnado ? Localizacao.T("teleportar_para_voce") : Localizacao.T("convocar_desc");
                NativeItem item = new NativeItem(placa + " - " + nome, desc);
                // placa is a fresh local on each iteration, so every item's lambda summons its own
                // plate rather than the last one in the loop.
                item.Activated += (s, e) => ConvocarEspecifico(placa);
                _subVeiculos.Add(item);
            }
        }

        /// <summary>
        /// Rebuilds the removal list sorted by plate; activating an item removes that vehicle and
        /// then rebuilds this list so it disappears immediately.
        /// </summary>
        private void AtualizarMenuRemover()
        {
            _subRemover.Clear();
            if (_rastreados.Count == 0)
            {
                _subRemover.Add(new NativeItem(Localizacao.T("nenhum_veiculo_salvo"), Localizacao.T("nada_para_remover")));
                return;
            }
            foreach (var kv in _rastreados.OrderBy(v => v.Key))
            {
                string placa = kv.Key;
                NativeItem item = new NativeItem(placa, Localizacao.T("clique_para_remover"));
                item.Activated += (s, e) => { RemoverRastreado(placa); AtualizarMenuRemover(); };
                _subRemover.Add(item);
            }
        }

        private void AtualizarItemPersonagem()
        {
            var chave = _chavePersonagemAtual ?? "Padrao";
            var nome = NomePersonagemAmigavel(chave);
            // Counts come only from characters whose dictionaries already exist in memory; a
            // character never loaded shows 0 even if files exist on disk.
            var total = _rastreadosPorPersonagem.TryGetValue(chave, out var d0) ? d0.Count : 0;
            var mike = _rastreadosPorPersonagem.TryGetValue("Michael", out var d1) ? d1.Count : 0;
            var franklin = _rastreadosPorPersonagem.TryGetValue("Franklin", out var d2) ? d2.Count : 0;
            var trevor = _rastreadosPorPersonagem.TryGetValue("Trevor", out var d3) ? d3.Count : 0;
            // The counts above are computed first, but nothing is written until ConstruirMenu has
            // created the item.
            if (_itemPersonagem == null) return;
            _itemPersonagem.Title = Localizacao.T("rotulo_personagem", nome);
            _itemPersonagem.Description = Localizacao.T("rotulo_personagem_status", total, mike, franklin, trevor);
        }

        /// <summary>
        /// Sets all three Visible flags from the single state, so opening one menu hides the
        /// others; the suppression flag is raised around these assignments because hiding a menu
        /// raises its Closed event.
        /// </summary>
        private void DefinirMenuAtivo(EstadoMenu estado)
        {
            _menuAtivo = estado;
            _suprimirFechamento = true;
            _menu.Visible = _menuAtivo == EstadoMenu.Principal;
            _subVeiculos.Visible = _menuAtivo == EstadoMenu.Veiculos;
            _subRemover.Visible = _menuAtivo == EstadoMenu.Remover;
            _suprimirFechamento = false;
            if (_menuAtivo == EstadoMenu.Principal) AtualizarItemPersonagem();
        }

        /// <summary>
        /// Reading this property inserts an empty dictionary for the current key if none exists.
        /// AlternarPersonagemSeNecessario uses ContainsKey to decide whether to load from disk, so
        /// an entry created here counts as already loaded.
        /// </summary>
        private Dictionary<string, VeiculoRastreado> _rastreados
        {
            get
            {
                var atual = _chavePersonagemAtual ?? "Padrao";
                if (!_rastreadosPorPersonagem.TryGetValue(atual, out Dictionary<string, VeiculoRastreado> dict))
                {
                    dict = new Dictionary<string, VeiculoRastreado>();
                    _rastreadosPorPersonagem[atual] = dict;
                }
                return dict;
            }
        }

        /// <summary>
        /// Writes _metadata.json with the character's last plate (null if none) and a local
        /// timestamp. If the character folder does not exist yet, the write throws and is only
        /// logged at Debug level.
        /// </summary>
        private void SalvarMetadadosPersonagem(string chavePersonagem)
        {
            try
            {
                string caminho = ObterCaminhoSalvamentoPersonagem(chavePersonagem);
                string caminhoMeta = Path.Combine(caminho, "_metadata.json");
                var metadata = new
                {
                    UltimaPlacaSalva = _ultimaPlacaSalvaPorPersonagem.TryGetValue(chavePersonagem, out string p) ? p : null,
                    UltimoSalvamento = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };
                string json = JsonConvert.SerializeObject(metadata, Formatting.Indented);
                File.WriteAllText(caminhoMeta, json);
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Debug, "Erro ao salvar metadados: " + ex.Message);
            }
        }

        /// <summary>
        /// A missing file, unreadable JSON, or an empty UltimaPlacaSalva leaves the in-memory last
        /// plate unchanged; reading through dynamic means a missing property yields null rather
        /// than an exception.
        /// </summary>
        private void CarregarMetadadosPersonagem(string chavePersonagem)
        {
            try
            {
                string caminho = ObterCaminhoSalvamentoPersonagem(chavePersonagem);
                string caminhoMeta = Path.Combine(caminho, "_metadata.json");
                if (File.Exists(caminhoMeta))
                {
                    string json = File.ReadAllText(caminhoMeta);
                    dynamic metadata = JsonConvert.DeserializeObject(json);
                    string ultimaPlaca = metadata?.UltimaPlacaSalva;
                    if (!string.IsNullOrEmpty(ultimaPlaca))
                    {
                        _ultimaPlacaSalvaPorPersonagem[chavePersonagem] = ultimaPlaca;
                        Log(SeveridadeLog.Debug, $"Metadados carregados: última placa = {ultimaPlaca}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Debug, "Erro ao carregar metadados: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads and writes the last plate of the current character, using "Padrao" while no
        /// character is known; the getter returns null when nothing was recorded.
        /// </summary>
        private string _ultimaPlacaSalva
        {
            get
            {
                var atual = _chavePersonagemAtual ?? "Padrao";
                return _ultimaPlacaSalvaPorPersonagem.TryGetValue(atual, out string p) ? p : null;
            }
            set
            {
                var atual = _chavePersonagemAtual ?? "Padrao";
                _ultimaPlacaSalvaPorPersonagem[atual] = value;
            }
        }

        private float CalcularDistancia(Vector3 pos1, Vector3 pos2)
        {
            float dx = pos1.X - pos2.X;
            float dy = pos1.Y - pos2.Y;
            float dz = pos1.Z - pos2.Z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Same as CalcularDistancia without the square root, for comparisons against squared
        /// limits; a 10 m limit becomes 100.
        /// </summary>
        private float CalcularDistanciaQuadrada(Vector3 pos1, Vector3 pos2)
        {
            float dx = pos1.X - pos2.X;
            float dy = pos1.Y - pos2.Y;
            float dz = pos1.Z - pos2.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>
        /// Tries eleven points relative to the player and returns the first usable one. With the
        /// default 6 m, the order is: 6 m ahead, 6 m ahead shifted 3 m right or left, 11 m ahead,
        /// 10 m ahead shifted 4 m right or left, 5 m to each side, then 6 m behind and shifted 3 m.
        /// If every point fails, it falls back to 6 m ahead, dropped to ground height when ground
        /// is found.
        /// </summary>
        private Vector3 EncontrarPosicaoSpawn(Vehicle veiculo = null, float distanciaMinima = 6f)
        {
            var jogador = Game.Player.Character;
            var posicaoJogador = jogador.Position;
            var frenteJogador = jogador.ForwardVector;
            var direitaJogador = jogador.RightVector;
            
            Vector3[] posicoesTeste = new Vector3[]
            {
                posicaoJogador + frenteJogador * distanciaMinima,
                posicaoJogador + frenteJogador * distanciaMinima + direitaJogador * 3,
                posicaoJogador + frenteJogador * distanciaMinima - direitaJogador * 3,
                posicaoJogador + frenteJogador * (distanciaMinima + 5),
                posicaoJogador + frenteJogador * (distanciaMinima + 4) + direitaJogador * 4,
                posicaoJogador + frenteJogador * (distanciaMinima + 4) - direitaJogador * 4,
                posicaoJogador + direitaJogador * 5,
                posicaoJogador - direitaJogador * 5,
                posicaoJogador - frenteJogador * distanciaMinima,
                posicaoJogador - frenteJogador * distanciaMinima + direitaJogador * 3,
                posicaoJogador - frenteJogador * distanciaMinima - direitaJogador * 3
            };
            
            foreach (var teste in posicoesTeste)
            {
                // Points with no ground height are skipped; when ground is found, Z is replaced by
                // that height so the vehicle is placed on the ground.
                if (!World.GetGroundHeight(teste, out float altitude))
                    continue;
                
                var posicaoNoChao = new Vector3(teste.X, teste.Y, altitude);
                var veiculoNaArea = World.GetClosestVehicle(posicaoNoChao, 5f);
                
                // A vehicle within 5 m rejects the point unless it is the very vehicle being
                // moved, in which case the point is accepted at once and the ped and raycast
                // checks are skipped.
                if (veiculoNaArea != null && veiculoNaArea.Exists())
                {
                    if (veiculo != null && veiculo.Exists() && veiculoNaArea.Handle == veiculo.Handle)
                        return posicaoNoChao;
                    else
                        continue;
                }
                
                var pedProximo = World.GetClosestPed(posicaoNoChao, 3f);
                // The player is excluded so a point close to the player is not rejected by the
                // player's own presence.
                if (pedProximo != null && pedProximo.Exists() && pedProximo != jogador)
                {
                    continue;
                }
                
                var hit = World.Raycast(
                    new Vector3(posicaoNoChao.X, posicaoNoChao.Y, posicaoNoChao.Z + 10f),
                    new Vector3(posicaoNoChao.X, posicaoNoChao.Y, posicaoNoChao.Z - 10f),
                    (IntersectFlags)511
                );
                
                // A vertical ray from 10 m above to 10 m below must hit something within 5 m of
                // the ground height; otherwise the point is treated as unreliable ground and
                // skipped.
                if (!hit.DidHit || Math.Abs(hit.HitPosition.Z - posicaoNoChao.Z) > 5f)
                    continue;
                
                return posicaoNoChao;
            }
            
            var posicaoFallback = posicaoJogador + frenteJogador * distanciaMinima;
            if (World.GetGroundHeight(posicaoFallback, out float altitudeFallback))
                posicaoFallback.Z = altitudeFallback;
            return posicaoFallback;
        }

        /// <summary>
        /// Returns false with a Warning for a null or despawned vehicle, and false with an Error if
        /// InstallModKit throws, so callers can branch instead of catching.
        /// </summary>
        public bool GarantirModKit(Vehicle veiculo, string contexto = "")
        {
            if (veiculo == null || !veiculo.Exists())
            {
                Log(SeveridadeLog.Warning, "Falha ao definir mod kit " + contexto + ": Veículo nulo ou inexistente");
                return false;
            }
            try
            {
                veiculo.Mods.InstallModKit();
                return true;
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Error, "Falha ao instalar mod kit " + contexto + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Casts a ray from the gameplay camera along its view direction for distanciaMax metres,
        /// ignoring the player character. It returns the hit entity only if it is a vehicle that
        /// still exists; any failure yields null.
        /// </summary>
        private Vehicle ObterVeiculoRaycast(float distanciaMax)
        {
            try
            {
                var posicaoCamera = GameplayCamera.Position;
                var direcaoCamera = GameplayCamera.Direction;
                var destinoRaycast = posicaoCamera + direcaoCamera * distanciaMax;
                var raycast = World.Raycast(posicaoCamera, destinoRaycast, (IntersectFlags)511, Game.Player.Character);
                if (raycast.DidHit && raycast.HitEntity != null && raycast.HitEntity is Vehicle)
                {
                    var veiculo = (Vehicle)raycast.HitEntity;
                    if (veiculo.Exists()) return veiculo;
                }
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Warning, "Erro no raycast: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Picks the vehicle to act on, in this priority: the vehicle the camera aims at within 15
        /// m, if the player is inside its unlock range; then the vehicle entered last, within its
        /// range; then the nearest spawned tracked vehicle.
        /// </summary>
        private Vehicle ObterVeiculoAlvo()
        {
            var posicaoJogador = Game.Player.Character.Position;
            var alvoRaycast = ObterVeiculoRaycast(15f);
            if (alvoRaycast != null && alvoRaycast.Exists())
            {
                float distanciaAlvo = CalcularDistancia(posicaoJogador, alvoRaycast.Position);
                float distanciaDestravarAlvo = ObterDistanciaDestravar(alvoRaycast);
                if (distanciaAlvo <= distanciaDestravarAlvo) return alvoRaycast;
            }

            if (_veiculoAtual != null && _veiculoAtual.Exists())
            {
                float distanciaAtual = CalcularDistancia(posicaoJogador, _veiculoAtual.Position);
                float distanciaDestravarAtual = ObterDistanciaDestravar(_veiculoAtual);
                if (distanciaAtual <= distanciaDestravarAtual) return _veiculoAtual;
            }

            Vehicle melhorAlvo = null;
            // Starting at the base unlock distance means the third stage only accepts vehicles
            // closer than the base value, even when ObterDistanciaDestravar would allow a larger
            // vehicle to be farther away.
            float melhorDistancia = _config.DistanciaDestravar;
            foreach (var rastreado in _rastreados)
            {
                VeiculoRastreado dados = rastreado.Value;
                if (!dados.EstaSpawnado) continue;
                float distanciaVeiculo = CalcularDistancia(posicaoJogador, dados.VeiculoVivo.Position);
                float distanciaDestravarVeiculo = ObterDistanciaDestravar(dados.VeiculoVivo);
                if (distanciaVeiculo < melhorDistancia && distanciaVeiculo <= distanciaDestravarVeiculo)
                {
                    melhorDistancia = distanciaVeiculo;
                    melhorAlvo = dados.VeiculoVivo;
                }
            }
            return melhorAlvo;
        }

        /// <summary>
        /// Adds 40% of the model bounding-box diagonal to the base distance, capped at 15 m. With a
        /// base of 3, a 6 m diagonal gives 3 + 2.4 = 5.4, and a 40 m diagonal gives 19, which is
        /// capped to 15. It falls back to the base for a missing vehicle or when reading dimensions
        /// throws.
        /// </summary>
        private float ObterDistanciaDestravar(Vehicle veiculo)
        {
            if (veiculo == null || !veiculo.Exists()) return _config.DistanciaDestravar;
            try
            {
                veiculo.Model.GetDimensions(out var min, out var max);
                float comprimento = (max - min).Length();
                return Math.Min(_config.DistanciaDestravar + (comprimento * 0.4f), 15f);
            }
            catch { return _config.DistanciaDestravar; }
        }

        /// <summary>
        /// Recomputes distances for the current character only: from the live vehicle when spawned,
        /// otherwise from the saved position. A radius of 200 m, for example, is compared as 40,000
        /// against squared distances.
        /// </summary>
        private void AtualizarCacheDistancias(Vector3 posJogador)
        {
            _cacheDistancias.Clear();
            _veiculosProximos.Clear();
            float distanciaMaxSquared = _config.DistanciaStreaming * _config.DistanciaStreaming;
            
            foreach (var veiculo in _rastreados)
            {
                float distanciaSquared = CalcularDistanciaQuadrada(posJogador, veiculo.Value.EstaSpawnado ? veiculo.Value.VeiculoVivo.Position : (Vector3)veiculo.Value.Dados.Posicao);
                float distancia = (float)Math.Sqrt(distanciaSquared); // Custo único
                _cacheDistancias[veiculo.Key] = distancia;
                
                if (distanciaSquared <= distanciaMaxSquared)
                    _veiculosProximos.Add(veiculo.Key);
            }
        }

        /// <summary>
        /// Spawns at most five vehicles per tick from the near list, so the rest follow on later
        /// ticks. It then despawns any spawned vehicle whose cached distance exceeds the streaming
        /// radius. A plate missing from the cache reads as 0 and is kept, which is how
        /// ConvocarEspecifico protects a freshly summoned vehicle until the next refresh.
        /// </summary>
        private void ProcessarStreaming()
        {
            int spawnsNesteTick = 0;
            
            foreach (string placa in _veiculosProximos)
            {
                if (spawnsNesteTick >= 5) break;
                if (_rastreados.TryGetValue(placa, out VeiculoRastreado rastreado))
                {
                    if (!rastreado.EstaSpawnado)
                    {
                        SpawnarVeiculo(placa, rastreado);
                        spawnsNesteTick++;
                    }
                }
            }
            
            // Iterates over a copy, so the dictionary is not enumerated directly while
            // DespawnarVeiculo works on its entries.
            foreach (var kv in _rastreados.ToList())
            {
                string placa = kv.Key;
                VeiculoRastreado rastreado = kv.Value;
                
                if (rastreado.EstaSpawnado)
                {
                    float distancia = _cacheDistancias.TryGetValue(placa, out float dist) ? dist : 0f;
                    if (distancia > _config.DistanciaStreaming)
                    {
                        DespawnarVeiculo(placa, rastreado);
                    }
                }
            }
        }

        /// <summary>
        /// Dados.Spawnar creates the vehicle from saved data. The lock is reapplied only when the
        /// saved status is Locked, the vehicle is marked persistent, and a blip is added only when
        /// MostrarBlips is enabled. A null or missing result leaves VeiculoVivo unchanged, so the
        /// entry stays unspawned and ProcessarStreaming tries again later.
        /// </summary>
        private void SpawnarVeiculo(string placa, VeiculoRastreado rastreado)
        {
            try
            {
                var veiculo = rastreado.Dados.Spawnar();
                if (veiculo != null && veiculo.Exists())
                {
                    rastreado.VeiculoVivo = veiculo;
                    if (rastreado.Dados.StatusTrava == VehicleLockStatus.Locked)
                    {
                        DefinirStatusTrava(veiculo, VehicleLockStatus.Locked);
                    }
                    rastreado.VeiculoVivo.IsPersistent = true;
                    if (_config.MostrarBlips) CriarBlip(placa, rastreado);
                    Notificacao.PostarTicker(Localizacao.T("veiculo_spawnado", placa), false);
                }
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Error, $"Erro ao spawnar veículo {placa}: " + ex.Message);
            }
        }

        private void DespawnarVeiculo(string placa, VeiculoRastreado rastreado)
        {
            try
            {
                if (rastreado.VeiculoVivo != null && rastreado.VeiculoVivo.Exists())
                {
                    // State is captured before deletion so position and other saved fields follow
                    // the live vehicle; the tracking entry stays in place so the vehicle can be
                    // respawned later.
                    rastreado.Dados.Capturar(rastreado.VeiculoVivo);
                    rastreado.VeiculoVivo.IsPersistent = false;
                    rastreado.VeiculoVivo.Delete();
                    rastreado.VeiculoVivo = null;
                    if (rastreado.BlipVivo != null && rastreado.BlipVivo.Exists())
                    {
                        // A blip that still exists is moved to the captured position, so it keeps
                        // marking where the vehicle was stored.
                        rastreado.BlipVivo.Position = rastreado.Dados.Posicao;
                    }
                    Log(SeveridadeLog.Debug, Localizacao.T("veiculo_despawnado", placa));
                }
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Error, $"Erro ao despawnar veículo {placa}: " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces any existing blip with one attached to the live vehicle, named from the lock
        /// state and plate; any exception is swallowed, leaving the entry with or without a blip.
        /// </summary>
        private void CriarBlip(string placa, VeiculoRastreado rastreado)
        {
            try
            {
                if (rastreado.BlipVivo != null && rastreado.BlipVivo.Exists()) rastreado.BlipVivo.Delete();
                var blip = rastreado.VeiculoVivo.AddBlip();
                blip.Sprite = BlipSprite.PersonalVehicleCar;
                blip.Color = _config.UsarCorPersonagem ? ObterCorPersonagem() : BlipColor.Yellow;
                blip.Name = (rastreado.EstaTravado ? "[TRAVADO]" : "[DESTRAVADO]") + " " + placa;
                blip.Scale = 0.8f;
                blip.IsShortRange = true;
                rastreado.BlipVivo = blip;
            }
            catch { }
        }

        /// <summary>
        /// Records the current character key when the operation is queued, so the file is written
        /// to that character's folder even if the character changes before ProcessarFilas runs.
        /// </summary>
        private void EnfileirarSalvar(string placa, DadosVeiculoSalvo dados)
        {
            _filaSalvar.Enqueue(new OperacaoSalvar
            {
                Dados = dados, Placa = placa, ChavePersonagem = _chavePersonagemAtual ?? "Padrao",
                TempoFila = DateTime.Now
            });
        }

        /// <summary>
        /// ProcessarFilas rebuilds the path from Placa and the stored key; the NomeArquivo value is
        /// not read there.
        /// </summary>
        private void EnfileirarDeletar(string placa, string nomeArquivo)
        {
            _filaDeletar.Enqueue(new OperacaoDeletar { Placa = placa, ChavePersonagem = _chavePersonagemAtual ?? "Padrao", NomeArquivo = nomeArquivo });
        }

        /// <summary>
        /// Runs at most three saves, then at most three deletes. Since AoTick calls it no more than
        /// once per second, ten queued saves need four runs, about four seconds. Within one run,
        /// saves are processed before deletes.
        /// </summary>
        private void ProcessarFilas()
        {
            int processadosNesteTick = 0;
            while (_filaSalvar.Count > 0 && processadosNesteTick < 3)
            {
                var op = _filaSalvar.Dequeue();
                SalvarNoDiscoParaPersonagem(op.ChavePersonagem, op.Placa, op.Dados);
                processadosNesteTick++;
            }
            
            int deletadosNesteTick = 0;
            while (_filaDeletar.Count > 0 && deletadosNesteTick < 3)
            {
                var op = _filaDeletar.Dequeue();
                string caminho = Path.Combine(ObterCaminhoSalvamentoPersonagem(op.ChavePersonagem), "vehicle_" + op.Placa + ".json");
                if (File.Exists(caminho)) File.Delete(caminho);
                deletadosNesteTick++;
            }
        }

        /// <summary>
        /// Remembers the current weapon, switches to unarmed, waits 100 ms, and requests the fob
        /// model for up to 1000 ms. It then plays the click animation and attaches the prop to the
        /// right hand. AoTick removes the prop once game time passes the deadline set here, 1200 ms
        /// later. The waits pause this script's thread.
        /// </summary>
        private void ReproduzirAnimacaoChaveiro()
        {
            if (!_config.HabilitarAnimeChaveiro) return;
            try
            {
                var personagem = Game.Player.Character;
                _hashArmaArmazenada = personagem.Weapons.Current != null ? personagem.Weapons.Current.Hash : WeaponHash.Unarmed;
                personagem.Weapons.Select(WeaponHash.Unarmed, true);
                Script.Wait(100);
                var modelo = new Model("lr_prop_carkey_fob");
                modelo.Request(1000);
                if (modelo.IsLoaded)
                {
                    // Any previous fob is deleted first, so a rapid second lock does not leave an
                    // extra prop attached.
                    if (_chaveiroAtivo != null && _chaveiroAtivo.Exists()) _chaveiroAtivo.Delete();
                    personagem.Task.PlayAnimation("anim@mp_player_intmenu@key_fob@", "fob_click", 8.0f, -8.0f, -1, AnimationFlags.None, 0f);
                    _chaveiroAtivo = Prop.Create(modelo, personagem.Position, false, false);
                    if (_chaveiroAtivo != null && _chaveiroAtivo.Exists())
                    {
                        _chaveiroAtivo.AttachTo(personagem.Bones["SKEL_R_HAND"],
                            new Vector3(0.14f, 0.03f, -0.02f), new Vector3(-90, 0, 0));
                        _tempoDeletarChaveiro = Game.GameTime + INTERVALO_ATUALIZACAO_DISTANCIA;
                    }
                }
                // Releases the model request whether or not loading succeeded, since the created
                // prop does not need the request kept.
                modelo.MarkAsNoLongerNeeded();
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Warning, "Erro na animação do chaveiro: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the fob prop and re-selects the stored weapon; Unarmed acts as the "nothing
        /// stored" marker and is reset after restoring.
        /// </summary>
        private void LimparChaveiro()
        {
            if (_chaveiroAtivo != null && _chaveiroAtivo.Exists())
            {
                _chaveiroAtivo.Delete();
                _chaveiroAtivo = null;
            }
            if (_hashArmaArmazenada != WeaponHash.Unarmed)
            {
                Game.Player.Character.Weapons.Select(_hashArmaArmazenada, true);
                _hashArmaArmazenada = WeaponHash.Unarmed;
            }
        }

        public void DefinirStatusTrava(Vehicle veiculo, VehicleLockStatus status)
        {
            if (veiculo == null || !veiculo.Exists()) return;
            veiculo.LockStatus = status;
        }

        /// <summary>
        /// Maps the player model hash to one of three fixed keys by comparing against constants.
        /// Any other model, a missing player, or an exception keeps the previous key, or "Padrao"
        /// if there is none, so a different model keeps the last known character's vehicles.
        /// </summary>
        private string ObterChavePersonagem()
        {
            try
            {
                var personagem = Game.Player.Character;
                if (personagem == null || !personagem.Exists()) return _chavePersonagemAtual ?? "Padrao";
                uint modelo = (uint)personagem.Model.Hash;
                if (modelo == 225514697u) return "Michael";
                if (modelo == 2602752943u) return "Franklin";
                if (modelo == 2608926626u) return "Trevor";
                return _chavePersonagemAtual ?? "Padrao";
            }
            catch { return _chavePersonagemAtual ?? "Padrao"; }
        }

        /// <summary>
        /// Uses the same three model constants as ObterChavePersonagem to pick a blip colour, with
        /// yellow for any other model.
        /// </summary>
        private BlipColor ObterCorPersonagem()
        {
            uint modelo = (uint)Game.Player.Character.Model.Hash;
            if (modelo == 225514697u) return BlipColor.Blue;
            if (modelo == 2602752943u) return BlipColor.Green;
            if (modelo == 2608926626u) return (BlipColor)51;
            return BlipColor.Yellow;
        }

        /// <summary>
        /// Returns the key unchanged in every case, including unknown keys and "Padrao".
        /// </summary>
        private string NomePersonagemAmigavel(string chave)
        {
            switch (chave)
            {
                case "Michael": return "Michael";
                case "Franklin": return "Franklin";
                case "Trevor": return "Trevor";
                default: return chave;
            }
        }

        /// <summary>
        /// Turns an owner hash back into one of the three names; any other value, including the 0
        /// stored when no owner was recorded, gives "Desconhecido".
        /// </summary>
        private string NomePersonagemHash(uint hashPersonagem)
        {
            if (hashPersonagem == 225514697u) return "Michael";
            if (hashPersonagem == 2602752943u) return "Franklin";
            if (hashPersonagem == 2608926626u) return "Trevor";
            return "Desconhecido";
        }
        private string ObterCaminhoSalvamentoPersonagem(string chavePersonagem)
        {
            // Splitting on invalid file-name characters and joining with "_" replaces each one;
            // "a:b" becomes "a_b", while keys like "Michael" are unchanged.
            string nomeDir = string.Join("_", chavePersonagem.Split(Path.GetInvalidFileNameChars()));
            return Path.Combine(CaminhoRaizSalvamento, nomeDir);
        }

        /// <summary>
        /// Creates the character folder, writes vehicle_&lt;plate&gt;.json as indented JSON, marks
        /// that plate as the character's last saved plate and rewrites the metadata. Auto-saves
        /// pass through here too, so the last plate becomes whichever vehicle was written most
        /// recently.
        /// </summary>
        private void SalvarNoDiscoParaPersonagem(string chavePersonagem, string placa, DadosVeiculoSalvo dados)
        {
            try
            {
                string caminho = ObterCaminhoSalvamentoPersonagem(chavePersonagem);
                Directory.CreateDirectory(caminho);
                string json = JsonConvert.SerializeObject(dados, Formatting.Indented);
                string caminhoArquivo = Path.Combine(caminho, "vehicle_" + placa + ".json");
                File.WriteAllText(caminhoArquivo, json);
                _ultimaPlacaSalvaPorPersonagem[chavePersonagem] = placa;
                SalvarMetadadosPersonagem(chavePersonagem);
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Error, $"Erro ao salvar {placa}: " + ex.Message);
            }
        }

        /// <summary>
        /// While the player is in a vehicle, or until they leave the one entered last, that vehicle
        /// always goes through SalvarETravar. Otherwise the target from ObterVeiculoAlvo is toggled
        /// if tracked, or saved and locked if not. Errors become an error ticker.
        /// </summary>
        private void AlternarTravaProximo()
        {
            try
            {
                if (_veiculoAtual != null && _veiculoAtual.Exists())
                {
                    // This path goes to SalvarETravar even when the vehicle is already tracked, so
                    // the entry is rebuilt and locked rather than toggled.
                    SalvarETravar(_veiculoAtual);
                    return;
                }
                var veiculo = ObterVeiculoAlvo();
                if (veiculo == null || !veiculo.Exists())
                {
                    Notificacao.PostarTicker(Localizacao.T("nenhum_veiculo_proximo", _config.DistanciaDestravar), false);
                    return;
                }
                string placa = ObterPlaca(veiculo);
                if (_rastreados.TryGetValue(placa, out VeiculoRastreado rastreado))
                {
                    // Cooldown per vehicle. With SegundosRecargaTrava = 3 and 1.4 s elapsed, the
                    // message shows 3 - 1 = 2 seconds left, since the elapsed time is truncated.
                    var diferenca = DateTime.Now - rastreado.UltimaAlternanciaTrava;
                    if (diferenca.TotalSeconds < _config.SegundosRecargaTrava)
                    {
                        Notificacao.PostarTicker(Localizacao.T("esperar_recarga", _config.SegundosRecargaTrava - (int)diferenca.TotalSeconds), false);
                        return;
                    }
                    // An owner hash of 0 lets anyone toggle; otherwise only a player with the same
                    // model hash that saved the vehicle can toggle it.
                    if (rastreado.Dados.HashPersonagemDono != 0 && rastreado.Dados.HashPersonagemDono != Game.Player.Character.Model.Hash)
                    {
                        // Model.Hash is an int while the name constants are uint, so the value is
                        // reinterpreted without an overflow check; a negative int maps to a large
                        // uint.
                        string dono = NomePersonagemHash(unchecked((uint)rastreado.Dados.HashPersonagemDono));
                        Notificacao.PostarTicker(Localizacao.T("veiculo_pertence", dono), false);
                        return;
                    }
                    rastreado.EstaTravado = !rastreado.EstaTravado;
                    var status = rastreado.EstaTravado ? VehicleLockStatus.Locked : VehicleLockStatus.Unlocked;
                    DefinirStatusTrava(veiculo, status);
                    // The position is frozen while locked and released on unlock, matching the
                    // freeze SalvarETravar applies.
                    veiculo.IsPositionFrozen = status == VehicleLockStatus.Locked;
                    rastreado.UltimaAlternanciaTrava = DateTime.Now;
                    // Capture runs before StatusTrava is assigned, so the saved lock state is the
                    // new one regardless of what Capturar reads from the vehicle.
                    rastreado.Dados.Capturar(veiculo);
                    rastreado.Dados.StatusTrava = status;
                    if (_config.PiscarLuzesAoTravar) ReproduzirAnimacaoTrava(veiculo);
                    veiculo.SoundHorn(_config.DuracaoBuzinaMs);
                    if (rastreado.EstaTravado) ReproduzirAnimacaoChaveiro();
                    AtualizarBlip(rastreado);
                    EnfileirarSalvar(placa, rastreado.Dados);
                    AtualizarItemPersonagem();
                    string statusTexto = rastreado.EstaTravado ? Localizacao.T("travado") : Localizacao.T("destravado");
                    Notificacao.PostarTicker(Localizacao.T("status_veiculo_notif", placa, statusTexto), false);
                }
                else
                {
                    SalvarETravar(veiculo);
                }
            }
            catch (Exception ex)
            {
                Notificacao.PostarTicker("[AlternarTravaProximo] Erro: " + ex.Message, true);
            }
        }

        /// <summary>
        /// Resolves a usable plate, enforces MaxVeiculos, then builds the saved data from the live
        /// vehicle with the player model as owner. It locks, freezes and persists the vehicle,
        /// registers it under the plate, plays feedback, and queues the file write. An existing
        /// entry with the same plate is replaced, and the limit counts it, so re-saving a tracked
        /// vehicle at the limit is rejected.
        /// </summary>
        private void SalvarETravar(Vehicle veiculo)
        {
            try
            {
                string placa = ObterPlaca(veiculo);
                placa = GarantirPlacaUnica(veiculo, placa);
                if (string.IsNullOrEmpty(placa))
                {
                    Notificacao.PostarTicker(Localizacao.T("falha_gerar_placa"), true);
                    return;
                }
                if (_rastreados.Count >= _config.MaxVeiculos)
                {
                    Notificacao.PostarTicker(Localizacao.T("limite_atingido", _config.MaxVeiculos), true);
                    return;
                }
                var dados = new DadosVeiculoSalvo(veiculo);
                dados.Placa = placa;
                dados.StatusTrava = VehicleLockStatus.Locked;
                dados.HashPersonagemDono = Game.Player.Character.Model.Hash;
                DefinirStatusTrava(veiculo, VehicleLockStatus.Locked);
                veiculo.IsPositionFrozen = true;
                veiculo.IsPersistent = true;
                // Id is one more than the current count of the current character's tracked
                // vehicles.
                var rastreado = new VeiculoRastreado { Dados = dados, VeiculoVivo = veiculo, EstaTravado = true, UltimaAlternanciaTrava = DateTime.Now, Id = _rastreados.Count + 1 };
                _rastreados[placa] = rastreado;
                _ultimaPlacaSalva = placa;
                // Metadata is written at once, while the vehicle file waits in the queue.
                SalvarMetadadosPersonagem(_chavePersonagemAtual ?? "Padrao");
                if (_config.PiscarLuzesAoTravar) ReproduzirAnimacaoTrava(veiculo);
                veiculo.SoundHorn(_config.DuracaoBuzinaMs);
                ReproduzirAnimacaoChaveiro();
                AtualizarBlip(rastreado);
                EnfileirarSalvar(placa, dados);
                Notificacao.PostarTicker(Localizacao.T("veiculo_salvo_travado", placa), false);
            }
            catch (Exception ex)
            {
                Notificacao.PostarTicker("[SalvarETravar] Erro: " + ex.Message, true);
            }
        }

        /// <summary>
        /// Reads the plate up to three times with a 50 ms pause after each empty result, so a
        /// vehicle that never reports one costs about 150 ms of script time. It returns the literal
        /// "UNKNOWN", which GarantirPlacaUnica treats as invalid.
        /// </summary>
        private string ObterPlaca(Vehicle veiculo)
        {
            for (int tentativa = 0; tentativa < 3; tentativa++)
            {
                string placa = veiculo.Mods.LicensePlate?.Trim();
                if (!string.IsNullOrEmpty(placa)) return placa;
                Script.Wait(50);
            }
            return "UNKNOWN";
        }

        /// <summary>
        /// Draws 8 random characters and retries only while the plate already exists for the
        /// current character, up to 50 attempts; after that the last draw is returned even if it
        /// collides. Other characters' plates and world vehicles are not checked.
        /// </summary>
        private string GerarPlacaUnica()
        {
            string placa;
            int tentativas = 0;
            do
            {
                var sb = new StringBuilder(TamanhoPlaca);
                for (int i = 0; i < TamanhoPlaca; i++)
                    sb.Append(CaracteresPlaca[_randomPlaca.Next(CaracteresPlaca.Length)]);
                placa = sb.ToString();
                tentativas++;
            } while (_rastreados.ContainsKey(placa) && tentativas < 50);
            return placa;
        }

        /// <summary>
        /// Keeps the captured plate unless it is empty, "UNKNOWN" or "MENYOO" (ignoring case and
        /// spaces), or another live vehicle with a different handle is tracked under it. In either
        /// of those cases it writes a new random plate onto the vehicle. A tracked entry whose
        /// vehicle is not spawned does not count as a conflict, so an identical plate is reused.
        /// </summary>
        private string GarantirPlacaUnica(Vehicle veiculo, string placaCapturada)
        {
            string placaNormalizada = placaCapturada?.Trim().ToUpperInvariant();
            bool placaInvalida = string.IsNullOrEmpty(placaNormalizada) || placaNormalizada == "UNKNOWN" || placaNormalizada == "MENYOO";
            // The lookup uses the captured text as given, not the uppercased form used for the
            // validity check.
            bool placaJaUsada = !placaInvalida && _rastreados.TryGetValue(placaCapturada, out var outroVeiculo) && 
                                 outroVeiculo.VeiculoVivo != null && outroVeiculo.VeiculoVivo.Exists() && 
                                 outroVeiculo.VeiculoVivo.Handle != veiculo.Handle;
            if (!placaInvalida && !placaJaUsada) return placaCapturada;
            string novaPlaca = GerarPlacaUnica();
            veiculo.Mods.LicensePlate = novaPlaca;
            string motivo = placaInvalida ? "placa inválida (vazia, UNKNOWN ou MENYOO)" : "placa '" + placaCapturada + "' em conflito com outro veículo";
            Log(SeveridadeLog.Info, "Veículo com " + motivo + " - nova placa gerada: " + novaPlaca);
            return novaPlaca;
        }

        /// <summary>
        /// Only summons when the character's last plate is still tracked; a removed or never-set
        /// plate gives a notice instead.
        /// </summary>
        private void ConvocarUltimoSalvo()
        {
            if (_ultimaPlacaSalva == null || !_rastreados.ContainsKey(_ultimaPlacaSalva))
            {
                Notificacao.PostarTicker(Localizacao.T("nenhum_salvo_ainda"), false);
                return;
            }
            ConvocarEspecifico(_ultimaPlacaSalva);
        }

        /// <summary>
        /// A spawned vehicle is moved next to the player, turned to the player's heading and
        /// dropped to ground height, and it passes itself to EncontrarPosicaoSpawn so its own spot
        /// counts as free. An unspawned one gets its saved position and heading overwritten and is
        /// spawned there. Its cache entry is removed, so ProcessarStreaming reads 0 and does not
        /// despawn it before the next refresh.
        /// </summary>
        private void ConvocarEspecifico(string placa)
        {
            try
            {
                if (!_rastreados.ContainsKey(placa))
                {
                    Notificacao.PostarTicker(Localizacao.T("veiculo_nao_encontrado", placa), false);
                    return;
                }
                var rastreado = _rastreados[placa];
                if (rastreado.EstaSpawnado)
                {
                    var posicaoSpawn = EncontrarPosicaoSpawn(rastreado.VeiculoVivo);
                    rastreado.VeiculoVivo.Position = posicaoSpawn;
                    rastreado.VeiculoVivo.Heading = Game.Player.Character.Heading;
                    if (World.GetGroundHeight(posicaoSpawn, out float alt)) rastreado.VeiculoVivo.Position = new Vector3(posicaoSpawn.X, posicaoSpawn.Y, alt);
                    Notificacao.PostarTicker(Localizacao.T("veiculo_teleportado", placa), false);
                }
                else
                {
                    var posicaoSpawn = EncontrarPosicaoSpawn();
                    rastreado.Dados.Posicao = posicaoSpawn;
                    rastreado.Dados.Direcao = Game.Player.Character.Heading;
                    var veiculo = rastreado.Dados.Spawnar();
                    if (veiculo != null)
                    {
                        rastreado.VeiculoVivo = veiculo;
                        _cacheDistancias.Remove(placa);
                        AtualizarBlip(rastreado);
                        Notificacao.PostarTicker(Localizacao.T("veiculo_convocado", placa), false);
                    }
                }
                // Set in both branches, so the summoned plate becomes the target of
                // ConvocarUltimoSalvo, even when spawning returned null.
                _ultimaPlacaSalva = placa;
            }
            catch (Exception ex)
            {
                Notificacao.PostarTicker("[ConvocarEspecifico] Erro: " + ex.Message, true);
            }
        }

        /// <summary>
        /// Deletes the blip, unlocks and deletes any live vehicle, queues deletion of its file
        /// under the current character, and drops the entry. The last plate is cleared if it
        /// pointed here, so ConvocarUltimoSalvo reports that nothing is saved.
        /// </summary>
        private void RemoverRastreado(string placa)
        {
            try
            {
                if (!_rastreados.ContainsKey(placa)) return;
                var rastreado = _rastreados[placa];
                if (rastreado.BlipVivo != null && rastreado.BlipVivo.Exists()) rastreado.BlipVivo.Delete();
                if (rastreado.VeiculoVivo != null && rastreado.VeiculoVivo.Exists())
                {
                    rastreado.VeiculoVivo.LockStatus = VehicleLockStatus.Unlocked;
                    rastreado.VeiculoVivo.Delete();
                }
                EnfileirarDeletar(placa, "vehicle_" + placa + ".json");
                _rastreados.Remove(placa);
                if (_ultimaPlacaSalva == placa) _ultimaPlacaSalva = null;
                AtualizarItemPersonagem();
                Notificacao.PostarTicker(Localizacao.T("veiculo_removido", placa), false);
            }
            catch (Exception ex)
            {
                Notificacao.PostarTicker("[RemoverRastreado] Erro: " + ex.Message, true);
            }
        }

        /// <summary>
        /// Always removes the old blip and creates a new one only when the vehicle is live and
        /// MostrarBlips is on. The name includes status, plate and owner, for example "[TRAVADO]
        /// ABC12345 (Franklin)". These status labels are fixed strings, not localized.
        /// </summary>
        private void AtualizarBlip(VeiculoRastreado rastreado)
        {
            try
            {
                if (rastreado.BlipVivo != null && rastreado.BlipVivo.Exists()) rastreado.BlipVivo.Delete();
                if (rastreado.VeiculoVivo != null && rastreado.VeiculoVivo.Exists() && _config.MostrarBlips)
                {
                    var blip = rastreado.VeiculoVivo.AddBlip();
                    blip.Sprite = BlipSprite.PersonalVehicleCar;
                    blip.Color = _config.UsarCorPersonagem ? ObterCorPersonagem() : BlipColor.Yellow;
                    string status = rastreado.EstaTravado ? "[TRAVADO]" : "[DESTRAVADO]";
                    string nomeDono = NomePersonagemHash(unchecked((uint)rastreado.Dados.HashPersonagemDono));
                    blip.Name = status + " " + rastreado.Dados.Placa + " (" + nomeDono + ")";
                    blip.Scale = 0.8f;
                    blip.IsShortRange = true;
                    rastreado.BlipVivo = blip;
                }
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Warning, "Erro ao atualizar blip: " + ex.Message);
            }
        }

        /// <summary>
        /// Alternates the SET_VEHICLE_LIGHTS value between 2 and 0 with 200 ms waits, so three
        /// flashes pause this script for about 1.2 s. It stops early if the vehicle disappears
        /// mid-loop, and the final call leaves the value at 0.
        /// </summary>
        private void ReproduzirAnimacaoTrava(Vehicle veiculo)
        {
            if (veiculo == null || !veiculo.Exists()) return;
            try
            {
                for (int i = 0; i < _config.ContagemPiscadasLuz; i++)
                {
                    if (!veiculo.Exists()) break;
                    Function.Call(Hash.SET_VEHICLE_LIGHTS, veiculo, 2);
                    Script.Wait(200);
                    if (!veiculo.Exists()) break;
                    Function.Call(Hash.SET_VEHICLE_LIGHTS, veiculo, 0);
                    Script.Wait(200);
                }
                Function.Call(Hash.SET_VEHICLE_LIGHTS, veiculo, 0);
            }
            catch { }
        }

        /// <summary>
        /// Runs every frame in a fixed order: menus are processed first, and the character switch
        /// comes before anything that reads _rastreados so the right dictionary is used. Then come
        /// input, help text, the distance cache, streaming, the queues, fob cleanup, auto-save and
        /// the watchdog.
        /// </summary>
        private void AoTick(object sender, EventArgs _)
        {
            try
            {
                _pool.Process();
                var jogador = Game.Player.Character;
                // Returning here skips all remaining steps, including queues and auto-save, while
                // no player character exists.
                if (jogador == null || !jogador.Exists()) return;
                AlternarPersonagemSeNecessario();
                var veiculoAtual = jogador.CurrentVehicle;
                bool noVeiculo = veiculoAtual != null && veiculoAtual.Exists();
                if (noVeiculo && !_estavaNoVeiculo) _veiculoAtual = veiculoAtual;
                else if (!noVeiculo && _estavaNoVeiculo) _veiculoAtual = null;
                _estavaNoVeiculo = noVeiculo;
                // The disabled-control checks read input even when the game has disabled that
                // control; 2 is the control group passed to the native.
                bool controleBotaoTravar = Function.Call<bool>(Hash.IS_DISABLED_CONTROL_JUST_PRESSED, 2, (int)_config.BotaoControleTravar);
                if (controleBotaoTravar) AlternarTravaProximo();
                bool controleMenuModificador = Function.Call<bool>(Hash.IS_DISABLED_CONTROL_PRESSED, 2, (int)_config.BotaoControleModificadorMenu);
                bool controleMenuAcao = Function.Call<bool>(Hash.IS_DISABLED_CONTROL_JUST_PRESSED, 2, (int)_config.BotaoControleAcaoMenu);
                // The menu toggles only when the modifier is held and the action button is pressed
                // on this frame.
                if (controleMenuModificador && controleMenuAcao)
                {
                    if (_menuAtivo == EstadoMenu.Nenhum) DefinirMenuAtivo(EstadoMenu.Principal);
                    else DefinirMenuAtivo(EstadoMenu.Nenhum);
                }
                // The hint appears only on foot with no menu open, and is re-requested every frame
                // because ShowHelpTextThisFrame lasts a single frame.
                if (!noVeiculo && _menuAtivo == EstadoMenu.Nenhum)
                {
                    var veiculoAlvo = ObterVeiculoAlvo();
                    if (veiculoAlvo != null && veiculoAlvo.Exists())
                    {
                        string placaAlvo = ObterPlaca(veiculoAlvo);
                        if (_rastreados.ContainsKey(placaAlvo) && _rastreados.TryGetValue(placaAlvo, out VeiculoRastreado dados))
                        {
                            string acao = dados.EstaTravado ? Localizacao.T("acao_destravar") : Localizacao.T("acao_travar");
                            GTA.UI.Screen.ShowHelpTextThisFrame(Localizacao.T("texto_ajuda", _textoDicaTrava, acao, placaAlvo));
                        }
                        else if (Game.Player.Character.IsInVehicle() || _veiculoAtual != null)
                        {
                            GTA.UI.Screen.ShowHelpTextThisFrame(Localizacao.T("texto_ajuda", _textoDicaTrava, Localizacao.T("acao_salvar_travar"), placaAlvo));
                        }
                    }
                }
                var posPlayer = jogador.Position;
                // Standing still, the cache refreshes every 1200 ms; after moving more than 10 m
                // from the last refresh point, it refreshes at once.
                if (Game.GameTime >= _ultimaAtualizacaoDistancia + INTERVALO_ATUALIZACAO_DISTANCIA ||
                    CalcularDistanciaQuadrada(posPlayer, _ultimaPosicaoJogador) > 100f)
                {
                    AtualizarCacheDistancias(posPlayer);
                    _ultimaPosicaoJogador = posPlayer;
                    _ultimaAtualizacaoDistancia = Game.GameTime;
                }
                ProcessarStreaming();
                // Queue draining is limited to once per 1000 ms of game time, independent of frame
                // rate.
                if (Game.GameTime >= _ultimoProcessamentoFila + 1000)
                {
                    ProcessarFilas();
                    _ultimoProcessamentoFila = Game.GameTime;
                }
                // LimparChaveiro also restores the weapon, so it runs only once the fob deadline
                // has passed.
                if (_chaveiroAtivo != null && Game.GameTime > _tempoDeletarChaveiro)
                {
                    LimparChaveiro();
                }
                TickSalvamentoAuto();
                _contadorVigia++;
                if (_contadorVigia >= IntervaloVigiaTicks)
                {
                    _contadorVigia = 0;
                    ExecutarVigia();
                }
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Error, "Erro no tick: " + ex.Message);
            }
        }

        private void TickSalvamentoAuto()
        {
            // A zero or negative interval disables auto-save entirely.
            if (_config.IntervaloSegundosSalvamentoAuto <= 0) return;
            var agora = DateTime.Now;
            if ((agora - _ultimoSalvamentoAuto).TotalSeconds < _config.IntervaloSegundosSalvamentoAuto) return;
            // The timestamp is updated before saving, so a failing save waits a full interval
            // instead of retrying every tick. With an interval of 60, it runs about once per
            // minute.
            _ultimoSalvamentoAuto = agora;
            SalvarAutomaticamentePersonagem(_chavePersonagemAtual ?? "Padrao", _rastreados);
        }

        /// <summary>
        /// Captures state and the live lock status only for spawned vehicles and queues each one;
        /// despawned vehicles already had their state captured by DespawnarVeiculo.
        /// EnfileirarSalvar uses _chavePersonagemAtual, not chavePersonagem, to pick the folder.
        /// </summary>
        private void SalvarAutomaticamentePersonagem(string chavePersonagem, Dictionary<string, VeiculoRastreado> dict)
        {
            try
            {
                int totalSalvo = 0;
                foreach (var kv in dict)
                {
                    VeiculoRastreado dados = kv.Value;
                    if (dados.EstaSpawnado)
                    {
                        dados.Dados.Capturar(dados.VeiculoVivo);
                        dados.Dados.StatusTrava = dados.VeiculoVivo.LockStatus;
                        EnfileirarSalvar(kv.Key, dados.Dados);
                        totalSalvo++;
                    }
                }
                if (totalSalvo > 0) Log(SeveridadeLog.Debug, Localizacao.T("salvamento_auto_feito", totalSalvo, NomePersonagemAmigavel(chavePersonagem)));
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Error, "Erro no salvamento automático: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks only entries that still hold a live reference and finds ones whose vehicle no
        /// longer exists. If the saved position is more than 300 m from the player, the vehicle is
        /// moved near the player first. It is then spawned again, and gets a new blip if that
        /// succeeds. Entries despawned by streaming have a null reference and are skipped.
        /// </summary>
        private void ExecutarVigia()
        {
            foreach (var kv in _rastreados)
            {
                VeiculoRastreado rastreado = kv.Value;
                if (rastreado.VeiculoVivo == null) continue;
                if (!rastreado.VeiculoVivo.Exists())
                {
                    Log(SeveridadeLog.Debug, Localizacao.T("veiculo_desapareceu", kv.Key));
                    var posPlayer = Game.Player.Character.Position;
                    if (CalcularDistancia(rastreado.Dados.Posicao, posPlayer) > 300f)
                    {
                        var posicaoSpawn = EncontrarPosicaoSpawn();
                        rastreado.Dados.Posicao = posicaoSpawn;
                        rastreado.Dados.Direcao = Game.Player.Character.Heading;
                    }
                    var veiculoNovo = rastreado.Dados.Spawnar();
                    if (veiculoNovo != null)
                    {
                        rastreado.VeiculoVivo = veiculoNovo;
                        AtualizarBlip(rastreado);
                        Log(SeveridadeLog.Debug, Localizacao.T("veiculo_recriado", kv.Key));
                    }
                }
            }
        }

        private void AoTeclaPressionada(object sender, KeyEventArgs e)
        {
            try
            {
                // Ctrl plus the menu key is handled first and returns, so it wins even if the menu
                // key is also the lock or summon key.
                if (e.KeyCode == _config.TeclaMenu && e.Control)
                {
                    if (_menuAtivo == EstadoMenu.Nenhum) DefinirMenuAtivo(EstadoMenu.Principal);
                    else DefinirMenuAtivo(EstadoMenu.Nenhum);
                    e.SuppressKeyPress = true;
                    return;
                }
                if (e.KeyCode == _config.TeclaTravar)
                {
                    AlternarTravaProximo();
                    e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == _config.TeclaConvocar)
                {
                    ConvocarUltimoSalvo();
                    e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.Prior && e.Shift)
                {
                    RecarregarPersonagemAtualDoDisco();
                    Log(SeveridadeLog.Info, Localizacao.T("recarregado_do_disco"));
                    e.SuppressKeyPress = true;
                }
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Error, "Erro na tecla: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs every tick and returns at once unless the detected key changed. On the first
        /// detection the old key is null, so nothing is saved and no switch message is shown.
        /// </summary>
        private void AlternarPersonagemSeNecessario()
        {
            string novaChave = ObterChavePersonagem();
            if (novaChave == _chavePersonagemAtual) return;
            string chaveAntiga = _chavePersonagemAtual;
            if (chaveAntiga != null && _rastreadosPorPersonagem.TryGetValue(chaveAntiga, out Dictionary<string, VeiculoRastreado> dictAntigo))
            {
                // Called before _chavePersonagemAtual changes, so the queued writes still record
                // the old character's key and land in its folder.
                SalvarAutomaticamentePersonagem(chaveAntiga, dictAntigo);
                SalvarMetadadosPersonagem(chaveAntiga);
                // Only blips are removed; the old character's spawned vehicles stay in the world
                // but leave _rastreados, so streaming and the watchdog ignore them until that
                // character returns.
                foreach (var kv in dictAntigo)
                {
                    if (kv.Value.BlipVivo != null && kv.Value.BlipVivo.Exists())
                    {
                        kv.Value.BlipVivo.Delete();
                        kv.Value.BlipVivo = null;
                    }
                }
            }
            _chavePersonagemAtual = novaChave;
            // A character seen for the first time is read from disk; one already in memory only
            // reloads metadata and gets blips again for its spawned vehicles.
            if (!_rastreadosPorPersonagem.ContainsKey(novaChave))
            {
                CarregarPersonagemDoDisco(novaChave);
            }
            else
            {
                CarregarMetadadosPersonagem(novaChave);
                foreach (var kv in _rastreadosPorPersonagem[novaChave])
                {
                    if (kv.Value.EstaSpawnado) AtualizarBlip(kv.Value);
                }
            }
            string placaUltima = _ultimaPlacaSalva;
            if (!string.IsNullOrEmpty(placaUltima))
            {
                Log(SeveridadeLog.Debug, Localizacao.T("ultimo_veiculo_personagem", NomePersonagemAmigavel(novaChave), placaUltima));
            }
            if (chaveAntiga != null)
            {
                Log(SeveridadeLog.Info, Localizacao.T("personagem_alternado", NomePersonagemAmigavel(novaChave)));
            }
            if (_menuAtivo == EstadoMenu.Veiculos) AtualizarMenuListaVeiculos();
            if (_menuAtivo == EstadoMenu.Remover) AtualizarMenuRemover();
            AtualizarItemPersonagem();
        }

        /// <summary>
        /// Loads every *.json in the character folder except files starting with "_" (the
        /// metadata), newest first, keyed by the plate stored inside each file rather than the file
        /// name. Entries start unspawned and ProcessarStreaming spawns those in range. A bad file
        /// is logged and skipped, while a failure outside the loop leaves the character with an
        /// empty set.
        /// </summary>
        private void CarregarPersonagemDoDisco(string chavePersonagem)
        {
            try
            {
                var novoDict = new Dictionary<string, VeiculoRastreado>();
                string caminho = ObterCaminhoSalvamentoPersonagem(chavePersonagem);
                if (!Directory.Exists(caminho))
                {
                    Directory.CreateDirectory(caminho);
                    // A new folder means no saved vehicles; metadata is still read, though this
                    // folder cannot contain a metadata file yet.
                    _rastreadosPorPersonagem[chavePersonagem] = novoDict;
                    CarregarMetadadosPersonagem(chavePersonagem);
                    return;
                }
                
                CarregarMetadadosPersonagem(chavePersonagem);
                
                var arquivos = Directory.GetFiles(caminho, "*.json")
                                        .Where(f => !Path.GetFileName(f).StartsWith("_"))
                                        .OrderByDescending(f => File.GetLastWriteTime(f))
                                        .ToArray();
                int lidos = 0;
                string ultimaPlaca = null;
                foreach (string arquivo in arquivos)
                {
                    try
                    {
                        string json = File.ReadAllText(arquivo);
                        var dados = JsonConvert.DeserializeObject<DadosVeiculoSalvo>(json);
                        if (dados != null && !string.IsNullOrEmpty(dados.Placa))
                        {
                            // If two files hold the same plate, the one read later, which is the
                            // older file, overwrites the newer one.
                            novoDict[dados.Placa] = new VeiculoRastreado
                            {
                                Dados = dados, VeiculoVivo = null,
                                EstaTravado = dados.StatusTrava == VehicleLockStatus.Locked,
                                UltimaAlternanciaTrava = DateTime.MinValue, Id = novoDict.Count + 1
                            };
                            // Because the files are ordered newest first, this keeps the plate
                            // from the most recently written file.
                            if (string.IsNullOrEmpty(ultimaPlaca)) ultimaPlaca = dados.Placa;
                            lidos++;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(SeveridadeLog.Warning, "Erro ao carregar " + arquivo + ": " + ex.Message);
                    }
                }
                _rastreadosPorPersonagem[chavePersonagem] = novoDict;
                Log(SeveridadeLog.Info, Localizacao.T("contagem_carregada", lidos, NomePersonagemAmigavel(chavePersonagem)));
                
                // The newest file's plate is used as the last plate only when the metadata did not
                // supply one.
                if (!_ultimaPlacaSalvaPorPersonagem.ContainsKey(chavePersonagem) && !string.IsNullOrEmpty(ultimaPlaca))
                {
                    _ultimaPlacaSalvaPorPersonagem[chavePersonagem] = ultimaPlaca;
                    Log(SeveridadeLog.Debug, Localizacao.T("ultima_placa_definida", ultimaPlaca));
                }
            }
            catch (Exception ex)
            {
                Log(SeveridadeLog.Error, "Erro ao carregar personagem: " + ex.Message);
                _rastreadosPorPersonagem[chavePersonagem] = new Dictionary<string, VeiculoRastreado>();
            }
        }

        /// <summary>
        /// Deletes the current character's blips and live vehicles, drops its dictionary and reads
        /// it again from disk; ProcessarStreaming respawns those in range on the following ticks.
        /// Changes not yet written are lost, and saves still waiting in the queue are written after
        /// the reload.
        /// </summary>
        private void RecarregarPersonagemAtualDoDisco()
        {
            string chave = _chavePersonagemAtual ?? "Padrao";
            if (_rastreadosPorPersonagem.TryGetValue(chave, out Dictionary<string, VeiculoRastreado> dict))
            {
                foreach (var kv in dict)
                {
                    if (kv.Value.BlipVivo != null && kv.Value.BlipVivo.Exists()) kv.Value.BlipVivo.Delete();
                    if (kv.Value.VeiculoVivo != null && kv.Value.VeiculoVivo.Exists()) kv.Value.VeiculoVivo.Delete();
                }
            }
            _rastreadosPorPersonagem.Remove(chave);
            CarregarPersonagemDoDisco(chave);
            if (_menuAtivo == EstadoMenu.Veiculos) AtualizarMenuListaVeiculos();
            if (_menuAtivo == EstadoMenu.Remover) AtualizarMenuRemover();
        }

        /// <summary>
        /// On script abort, every character's vehicles are written directly, skipping the queues.
        /// Spawned ones are captured first, then metadata is written and the fob is removed so the
        /// weapon is restored. Any exception that reaches this level is swallowed and ends the
        /// remaining writes.
        /// </summary>
        private void AoAbortar(object sender, EventArgs e)
        {
            try
            {
                foreach (var perKv in _rastreadosPorPersonagem)
                {
                    string chavePer = perKv.Key;
                    foreach (var kv in perKv.Value)
                    {
                        if (kv.Value.EstaSpawnado) kv.Value.Dados.Capturar(kv.Value.VeiculoVivo);
                        SalvarNoDiscoParaPersonagem(chavePer, kv.Key, kv.Value.Dados);
                    }
                    SalvarMetadadosPersonagem(chavePer);
                }
                LimparChaveiro();
            }
            catch { }
        }
    }
}
