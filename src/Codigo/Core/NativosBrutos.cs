/*
 * Holds a fixed table of 64-bit unsigned constants grouped by vehicle feature (neon, xenon,
 * interior and dashboard colour, mod colours, convertible roof), named in a mix of Portuguese and
 * English. The class has no methods or state, so it only supplies values to other code in the
 * assembly.
 */
namespace VehiclePersistence
{
    /// <summary>
    /// Because these are const members, each value is copied into the referencing code at compile
    /// time instead of being read from this class at run time.
    /// </summary>
    internal static class NativosBrutos
    {
        // Neon
        public const ulong OBTER_COR_LUZES_NEON_VEICULO                       = 8510095654457341311UL;
        public const ulong LUZ_NEON_VEICULO_ATIVA                             = 10109334683377952421UL;
        public const ulong ATIVAR_LUZ_NEON_VEICULO                            = 3073461435007496809UL;
        public const ulong DEFINIR_COR_LUZES_NEON_VEICULO                     = 10235090006366889621UL;

        // Xenon
        public const ulong OBTER_COR_LUZES_XENON_VEICULO                      = 4467343895069330651UL;
        public const ulong DEFINIR_COR_LUZES_XENON_VEICULO                    = 16433691881432431111UL;

        // Cor interior e painel
        public const ulong OBTER_COR_INTERIOR_VEICULO                         = 9012939617897488694UL;
        public const ulong DEFINIR_COR_INTERIOR_VEICULO                        = 17585947422526242585UL;
        public const ulong OBTER_COR_PAINEL_VEICULO                           = 13214509638265019391UL;
        public const ulong DEFINIR_COR_PAINEL_VEICULO                          = 6956317558672667244UL;

        // Mod colors
        public const ulong GET_VEHICLE_MOD_COLOR_1                             = 16777699334157870739UL;
        public const ulong GET_VEHICLE_MOD_COLOR_2                             = 9320529165889799976UL;
        /// <summary>
        /// Unlike the mod colour getters and setters around them, these four custom-colour readers
        /// have no matching setter in this class.
        /// </summary>
        public const ulong GET_IS_VEHICLE_PRIMARY_COLOUR_CUSTOM                = 17335973723136045595UL;
        public const ulong GET_IS_VEHICLE_SECONDARY_COLOUR_CUSTOM              = 10451221855851406700UL;
        public const ulong GET_VEHICLE_CUSTOM_PRIMARY_COLOUR                   = 13136141173969739602UL;
        public const ulong GET_VEHICLE_CUSTOM_SECONDARY_COLOUR                 = 9478332663426216668UL;
        public const ulong SET_VEHICLE_MOD_COLOR_1                             = 4899557154630895032UL;
        public const ulong SET_VEHICLE_MOD_COLOR_2                             = 9323967158299838526UL;

        // Capota conversível
        public const ulong GET_VEHICLE_CONVERTIBLE_ROOF_STATE                =17925337595986853697UL;
        /// <summary>
        /// The roof group has one state reader and two separate actions, raise and lower, rather
        /// than a single setter taking a state.
        /// </summary>
        public const ulong RAISE_CONVERTIBLE_ROOF                               =10331173284347444336UL;
        public const ulong LOWER_CONVERTIBLE_ROOF                                  =16056774613380606013UL;
    }
}
