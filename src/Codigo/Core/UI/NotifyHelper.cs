using GTA.UI;

namespace VehiclePersistence
{
    /// <summary>
    /// Encapsula notificações no estilo ticker (feed do canto superior esquerdo).
    /// </summary>
    internal static class Notificacao
    {
        /// <summary>
        /// Posta no ticker com cor opcional (vermelho ou padrão).
        /// </summary>
        public static void PostarTicker(string mensagem, bool isErro = false)
        {
            // Every exception is swallowed, so a failed notification never interrupts the caller
            // but is silently lost.
            try
            {
                Notification.PostTicker(mensagem, isErro, true);
            }
            catch { }
        }
    }
}
