// Stand-in for the MES platform's Zth assemblies: the data context the handlers query through
// Zth.DB.DBHelper.Entities, kept in lists that the caller fills. Nothing else of Zth is called.
using System.Collections.Generic;
using MesEF;

namespace Zth.DB
{
    public class DBHelper
    {
        public MesEntities Entities { get; } = new MesEntities();
    }

    public class MesEntities
    {
        public List<YW_GCSBJSDJGC> YW_GCSBJSDJGC { get; } = new List<YW_GCSBJSDJGC>();
        public List<YW_GCSBJSDJGC_NR> YW_GCSBJSDJGC_NR { get; } = new List<YW_GCSBJSDJGC_NR>();
        public List<YW_GCSBXJGC> YW_GCSBXJGC { get; } = new List<YW_GCSBXJGC>();
        public List<YW_GCSBXJGC_NR> YW_GCSBXJGC_NR { get; } = new List<YW_GCSBXJGC_NR>();
        public List<YW_GYSBJSDJGC> YW_GYSBJSDJGC { get; } = new List<YW_GYSBJSDJGC>();
        public List<YW_GYSBJSDJGC_NR> YW_GYSBJSDJGC_NR { get; } = new List<YW_GYSBJSDJGC_NR>();
        public List<YW_GYSBXJGC> YW_GYSBXJGC { get; } = new List<YW_GYSBXJGC>();
        public List<YW_GYSBXJGC_NR> YW_GYSBXJGC_NR { get; } = new List<YW_GYSBXJGC_NR>();
        public List<YW_GCSBXX> YW_GCSBXX { get; } = new List<YW_GCSBXX>();
        public List<YW_GYSBTZ> YW_GYSBTZ { get; } = new List<YW_GYSBTZ>();
    }
}

namespace Zth.Helpers
{
    internal class Placeholder
    {
    }
}

namespace Zth.Entitys
{
    internal class Placeholder
    {
    }
}
