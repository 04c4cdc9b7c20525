// Stand-in for the board vendor's processor detection class (CpuDetect), which is not to be had.
// It reports the Vybrid family: that path needs the fewer native entries and frames the BP
// module's 7-bit serial link as 8N1, which the pseudo-terminals used here accept.
public static class CpuDetect
{
    public enum eSocFamily
    {
        SocFamily_None,
        SocFamily_PXA,
        SocFamily_Tegra,
        SocFamily_Vybrid,
    }

    public static eSocFamily Cop_GetSocFamily()
    {
        return eSocFamily.SocFamily_Vybrid;
    }
}
