/*
 * A serializable record of one ticket: its database id, app, code, reward, creation time and
 * redemption details.
 */
using System;

namespace TALLELIX.Api.Tickets
{
    [Serializable]
    public struct S_TicketInfo
    {
        public string dbId;
        public string appIdentifier;
        public string code;
        public string rewardKey;
        public string generatedAt;

        public string redeemedAt;
        public string redeemedByNickname;
    }
}
