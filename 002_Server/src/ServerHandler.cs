using ESPlus.Application.CustomizeInfo;
using OMCS.Passive;
using OMCS.Server;

namespace Server
{
    //implement ICustomizeHandler
    partial class ServerHandler : ICustomizeHandler
    {
    }


}
