using System;
using System.IO;
using System.Windows.Forms;
using GTA;
using VehiclePersistence;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PersistenceV4.Tests
{
    /// <summary>
    /// Um mundo novo e pastas scripts/ novas para cada teste; o script e abortado no fim.
    /// Le o que o jogador veria (saida padrao) e o que fica no disco.
    /// </summary>
    public abstract class Jogo : IDisposable
    {
        protected static readonly string Scripts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts");
        protected static readonly string Ini = Path.Combine(Scripts, "PersistenceV4.ini");
        private readonly TextWriter _saidaOriginal = Console.Out;
        private readonly StringWriter _saida = new StringWriter();
        protected Persistence4 Script;

        protected Jogo()
        {
            if (Directory.Exists(Scripts)) Directory.Delete(Scripts, true);
            Game.Reset();
            Console.SetOut(_saida);
        }

        protected string Saida => _saida.ToString();

        protected void Iniciar(string ini = null)
        {
            if (ini != null)
            {
                Directory.CreateDirectory(Scripts);
                File.WriteAllText(Ini, ini);
            }
            Script = new Persistence4();
        }

        protected static void Quadros(int n = 1)
        {
            for (int i = 0; i < n; i++) Game.RunFrame();
        }

        protected static void Tecla(Keys tecla)
        {
            Game.PressKey(tecla);
            Quadros();
        }

        public void Dispose()
        {
            Script?.Abort();
            Console.SetOut(_saidaOriginal);
        }
    }
}
