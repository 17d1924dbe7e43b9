namespace BigDataClientLib
{
    /// <summary>
    /// The value of each unit is the code in its comment. Inserting or reordering members shifts
    /// every later code. u_end_e follows the last unit, so it equals 0x1E.
    /// </summary>
    public enum unit_t
    {
        /// <summary>
        /// As 0, this is also the default value of an unassigned unit_t.
        /// </summary>
        u_invalid_e = 0, /* <0x00>                        */
        u_count_e, /* <0x01>                        */
        u_x_e, /* <0x02>                        */
        u_y_e, /* <0x03>                        */
        u_z_e, /* <0x04>                        */
        u_N_e, /* <0x05>                        */
        u_Percent_e, /* <0x06>                        */
        u_s_e, /* <0x07>                        */
        u_Hz_e, /* <0x08>                        */
        u_rpm_e, /* <0x09>                        */
        u_Rev_e, /* <0x0A>                        */
        u_Ord_e, /* <0x0B>                        */
        u_V_e, /* <0x0C>                        */
        u_Pa_e, /* <0x0D>                        */
        u_Nm_e, /* <0x0E>                        */
        u_C_e, /* <0x0F>                        */
        u_mps2_e, /* <0x10>                        */
        u_g_e, /* <0x11>                        */
        u_m_e, /* <0x12>                        */
        u_degree_e, /* <0x13>                        */
        u_rad_e, /* <0x14>                        */
        u_kmh_e, /* <0x15>                        */
        u_mph_e, /* <0x16>                        */
        u_mps_e, /* <0x17>                        */
        u_radps_e, /* <0x18>                        */
        u_radps2_e, /* <0x19>                        */
        u_A_e, /* <0x1A>                        */
        u_pu_e, /* <0x1B>                        */
        u_bar_e, /* <0x1C>                        */
        u_DtTm_e, /* <0x1D>                        */
		u_end_e
    }
}
