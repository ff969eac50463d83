/*
 * Response with a lobby count and two lists of BILobby entries, LobbyUsers and PendingToday, both
 * starting empty. LobbyCount is set on its own and not computed from the lists.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BILobbyReturn : GenericSvcReturn<BILobbyReturn>
    {
        public BILobbyReturn()
        {
            LobbyUsers = new List<BILobby>();
			PendingToday = new List<BILobby>();
        }

        public Int64 LobbyCount { get; set; }

        public List<BILobby> LobbyUsers { get; set; }

		public List<BILobby> PendingToday { get; set; }

		new public static BILobbyReturn FromCoreReturn(CoreReturn pRet, String pLang)
        {
            return (BILobbyReturn)GenericSvcReturn<BILobbyReturn>.FromCoreReturn<BILobbyReturn>(pRet, pLang);
        }
    }
}
