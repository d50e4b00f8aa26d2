using System;
using GTA;

namespace VehiclePersistence
{
    /// <summary>
    /// Estado de um veiculo monitorado (os dados salvos + o Vehicle vivo, se ha).
    /// </summary>
    internal class VeiculoRastreado
    {
        public DadosVeiculoSalvo Dados;
        public Vehicle VeiculoVivo;
        public Blip BlipVivo;
        /// <summary>
        /// This is false when no vehicle was assigned or when the assigned one no longer exists.
        /// </summary>
        public bool EstaSpawnado => VeiculoVivo != null && VeiculoVivo.Exists();
        public int Id { get; set; }

        // Estado atual da trava
        public bool EstaTravado = true;
        /// <summary>
        /// MinValue marks that no lock toggle has happened yet.
        /// </summary>
        public DateTime UltimaAlternanciaTrava = DateTime.MinValue;
    }

    /// <summary>
    /// Operacao de salvamento pendente.
    /// </summary>
    internal class OperacaoSalvar
    {
        public DadosVeiculoSalvo Dados { get; set; }
        public string Placa { get; set; }
        public string ChavePersonagem { get; set; }
        public DateTime TempoFila { get; set; }
    }

    /// <summary>
    /// Operacao de delecao pendente.
    /// </summary>
    internal class OperacaoDeletar
    {
        public string Placa { get; set; }
        public string ChavePersonagem { get; set; }
        public string NomeArquivo { get; set; }
    }
}
