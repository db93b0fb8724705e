// Stand-in for the MES platform's MesEF entities: only the properties the handlers read.
namespace MesEF
{
    /// <summary>工程设备 (engineering device) ledger.</summary>
    public class YW_GCSBXX
    {
        public string Id { get; set; }
        public string GCSBXX_MC { get; set; }
    }

    /// <summary>工艺设备 (process device) ledger.</summary>
    public class YW_GYSBTZ
    {
        public string Id { get; set; }
        public string GYSB_MC { get; set; }
    }

    public class JC_ItemType
    {
        public string Remarks { get; set; }
    }

    public class JC_DJJXLX
    {
        public string DJJXLX_MC { get; set; }
    }

    public class YW_GCSBJSDJGC
    {
        public string Id { get; set; }
        public string GCSB_Id { get; set; }
        public string GCSB_BM { get; set; }
        public string GCSB_GGXH { get; set; }
        public YW_GCSBXX YW_GCSBXX { get; set; }
    }

    public class YW_GCSBXJGC
    {
        public string Id { get; set; }
        public string GCSB_Id { get; set; }
        public string GCSB_BM { get; set; }
        public string GCSB_GGXH { get; set; }
        public YW_GCSBXX YW_GCSBXX { get; set; }
    }

    public class YW_GYSBJSDJGC
    {
        public string Id { get; set; }
        public string GYSB_Id { get; set; }
        public string GYSB_BM { get; set; }
        public string GYSB_GGXH { get; set; }
        public YW_GYSBTZ YW_GYSBTZ { get; set; }
    }

    public class YW_GYSBXJGC
    {
        public string Id { get; set; }
        public string GYSB_Id { get; set; }
        public string GYSB_BM { get; set; }
        public string GYSB_GGXH { get; set; }
        public YW_GYSBTZ YW_GYSBTZ { get; set; }
    }

    /// <summary>Check item of a spot-check plan; SFBQJC..SFJJBJC are the shift flags.</summary>
    public class YW_GCSBJSDJGC_NR
    {
        public string Id { get; set; }
        public string GCSBJCJCGC_Id { get; set; }
        public bool? SFBQJC { get; set; }
        public bool? SFBZJC { get; set; }
        public bool? SFBHJC { get; set; }
        public bool? SFJJBJC { get; set; }
        public string SX { get; set; }
        public string XX { get; set; }
        public string CKBZ { get; set; }
        public string SBXJYD { get; set; }
        public JC_ItemType JC_ItemType { get; set; }
        public JC_DJJXLX JC_DJJXLX { get; set; }
    }

    public class YW_GYSBJSDJGC_NR
    {
        public string Id { get; set; }
        public string GYSBJCJCGC_Id { get; set; }
        public bool? SFBQJC { get; set; }
        public bool? SFBZJC { get; set; }
        public bool? SFBHJC { get; set; }
        public bool? SFJJBJC { get; set; }
        public string SX { get; set; }
        public string XX { get; set; }
        public string CKBZ { get; set; }
        public string SBXJYD { get; set; }
        public JC_ItemType JC_ItemType { get; set; }
        public JC_DJJXLX JC_DJJXLX { get; set; }
    }

    /// <summary>Check item of a patrol plan.</summary>
    public class YW_GCSBXJGC_NR
    {
        public string Id { get; set; }
        public string GCSBXJGC_Id { get; set; }
        public bool? SFBQJC { get; set; }
        public bool? SFBZJC { get; set; }
        public bool? SFBHJC { get; set; }
        public bool? SFJJBJC { get; set; }
        public string JCNR { get; set; }
        public JC_ItemType JC_ItemType { get; set; }
    }

    public class YW_GYSBXJGC_NR
    {
        public string Id { get; set; }
        public string GYSBXJGC_Id { get; set; }
        public bool? SFBQJC { get; set; }
        public bool? SFBZJC { get; set; }
        public bool? SFBHJC { get; set; }
        public bool? SFJJBJC { get; set; }
        public string JCNR { get; set; }
        public JC_ItemType JC_ItemType { get; set; }
    }
}
