using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using Newtonsoft.Json.Linq;
using VehiclePersistence;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PersistenceV4.Tests
{
    /// <summary>
    /// Um mundo novo e pastas scripts/ novas para cada teste; o script e abortado no fim.
    /// Le so o que o jogador veria (saida padrao, mundo) e o que fica no disco.
    /// </summary>
    public abstract class Jogo : IDisposable
    {
        /// <summary>
        /// English texts for the assertions, and no lock cooldown, so tests can press the lock key
        /// in consecutive frames.
        /// </summary>
        protected const string En = "Language = en\nLockCooldownSeconds = 0\n";
        protected static readonly string Scripts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts");
        protected static readonly string Ini = Path.Combine(Scripts, "PersistenceV4.ini");
        private readonly TextWriter _saidaOriginal = Console.Out;
        private readonly StringWriter _saida = new StringWriter();
        protected Persistence4 Script;

        /// <summary>
        /// Tests run one at a time because they share this folder, Console.Out and the static game
        /// world.
        /// </summary>
        protected Jogo()
        {
            if (Directory.Exists(Scripts)) Directory.Delete(Scripts, true);
            Game.Reset();
            // Everything the host prints is captured here and read through Saida.
            Console.SetOut(_saida);
        }

        protected string Saida => _saida.ToString();
        protected static Ped Jogador => Game.Player.Character;

        /// <summary>Cria o script como o ScriptHookVDotNet; com ini, grava antes o PersistenceV4.ini.</summary>
        protected void Iniciar(string ini = null, string personagem = "player_one")
        {
            if (ini != null)
            {
                Directory.CreateDirectory(Scripts);
                File.WriteAllText(Ini, ini);
            }
            // The model picks the character folder: player_one saves under PersistV4/Franklin.
            Game.Player.ChangeModel(new Model(personagem));
            Script = new Persistence4();
            // One frame, so the script's first tick runs and the start-up tickers are already in
            // Saida.
            Quadros();
        }

        /// <summary>O jogo fecha (o script salva tudo) e abre de novo com um mundo vazio.</summary>
        protected void Reiniciar(string personagem = "player_one")
        {
            Game.Reset();
            Iniciar(null, personagem);
        }

        protected static void Quadros(int n = 1)
        {
            for (int i = 0; i < n; i++) Game.RunFrame();
        }

        /// <summary>Frames bastantes para a fila de salvamento e o cache de distancias rodarem.</summary>
        protected static void Esperar() => Quadros(80);

        protected static void Tecla(Keys tecla)
        {
            Game.PressKey(tecla);
            Quadros();
        }

        protected static void Controle(params GTA.Control[] controles)
        {
            Game.PressControls(controles);
            Quadros();
        }

        protected static Vehicle Criar(string placa)
        {
            var modelo = new Model("adder");
            modelo.Request(1000);
            // 5 units ahead of the player, with the same heading.
            var veiculo = Vehicle.Create(modelo, Jogador.Position + Jogador.ForwardVector * 5f, Jogador.Heading);
            veiculo.Mods.LicensePlate = placa;
            return veiculo;
        }

        protected static void IrPara(float x, float y)
        {
            Jogador.Position = new Vector3(x, y, 0f);
            Quadros();
        }

        protected static Vehicle SalvarNovo(string placa) => Salvar(Criar(placa));

        /// <summary>Entra no veiculo, salva e trava com L, sai e espera a fila gravar.</summary>
        protected static Vehicle Salvar(Vehicle veiculo)
        {
            // One frame inside before L, so the script sees the player in the vehicle when the key
            // arrives.
            Jogador.SetIntoVehicle(veiculo, VehicleSeat.Driver);
            Quadros();
            Tecla(Keys.L);
            Jogador.Task.LeaveVehicle();
            Esperar();
            return veiculo;
        }

        /// <summary>
        /// SingleOrDefault throws on two vehicles with one plate, so a summon that duplicates a
        /// vehicle fails the test.
        /// </summary>
        protected static Vehicle NoMundo(string placa) => World.GetAllVehicles().SingleOrDefault(v => v.Mods.LicensePlate == placa);

        /// <summary>
        /// For example, Franklin and SUM1 give scripts/PersistV4/Franklin/vehicle_SUM1.json.
        /// </summary>
        protected static string Arquivo(string personagem, string placa) => Path.Combine(Scripts, "PersistV4", personagem, "vehicle_" + placa + ".json");

        protected static JObject Json(string personagem, string placa) => JObject.Parse(File.ReadAllText(Arquivo(personagem, placa)));

        protected static void Pintar(Vehicle veiculo, int primaria, int secundaria) => Function.Call(Hash.SET_VEHICLE_COLOURS, veiculo, primaria, secundaria);

        protected static int[] Cores(Vehicle veiculo)
        {
            var p = new OutputArgument();
            var s = new OutputArgument();
            Function.Call(Hash.GET_VEHICLE_COLOURS, veiculo, p, s);
            return new[] { p.GetResult<int>(), s.GetResult<int>() };
        }

        /// <summary>Desce ate o item do menu visivel e o ativa.</summary>
        protected void Escolher(string titulo)
        {
            // Looks only at the latest menu drawing, where "  > " marks the highlighted item; a
            // menu must already be drawn, since with no "[menu]" Substring(-1) throws. After 12
            // steps it accepts whatever is highlighted.
            for (int i = 0; i < 12 && !Saida.Substring(Saida.LastIndexOf("[menu]")).Contains("  > " + titulo); i++)
                Controle(GTA.Control.FrontendDown);
            Controle(GTA.Control.FrontendAccept);
        }

        public void Dispose()
        {
            // Script is null when a test never called Iniciar.
            Script?.Abort();
            Console.SetOut(_saidaOriginal);
        }
    }
}
