// Stand-in for the MES platform's handler types (the platform that loads the plug-in is not
// rebuilt here): only what the handlers of Handler_YH use.
using System;
using System.Collections.Generic;

namespace Handler
{
    public interface IHandler
    {
        int Order { get; set; }

        HandlerContext Context { get; set; }
    }

    /// <summary>
    /// What the platform hands to a handler; the handlers look up "dbh" (a Zth.DB.DBHelper) in it.
    /// </summary>
    public class HandlerContext
    {
        public IDictionary<string, object> Context { get; set; } = new Dictionary<string, object>();
    }
}

namespace Handler.CreateHandler
{
    public interface ICreateHandler : IHandler
    {
        bool CreatingHandle(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID);

        bool CreatedHandle(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID);
    }
}

namespace Handler.UpdateHandler
{
    public interface IUpdateHandler : IHandler
    {
        bool UpdatingHandler(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID);

        bool UpdatedHandler(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID);
    }
}

namespace Handler.Attribute
{
    public enum HandleFlag
    {
        DEFAULT,
        Service,
        Update,
        UPDATE
    }

    /// <summary>
    /// Marks a handler class; For is the name of the entity type it handles.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class HandlerAttribute : System.Attribute
    {
        public string For { get; set; }

        public HandleFlag Flag { get; set; }
    }
}
