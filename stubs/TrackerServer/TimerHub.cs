// Stand-in for the tracker server's SignalR hub activity/realtimestatus: a connection signs in
// with a bearer token the stand-in issued (access_token query or Authorization header) and joins
// its user's group; a timer sync it sends is recorded and relayed to the user's other connections.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace Stubs.TrackerServer
{
    public class TimerHub : Hub
    {
        private readonly TrackerServer _server;

        public TimerHub(TrackerServer server)
        {
            _server = server;
        }

        public override async Task OnConnectedAsync()
        {
            var user = CurrentUser();
            if (user == null)
            {
                Context.Abort();
                return;
            }
            await Groups.AddToGroupAsync(Context.ConnectionId, user.UserId.ToString());
            await base.OnConnectedAsync();
        }

        public async Task BroadcastTimerSync(JsonElement timerSync)
        {
            var user = CurrentUser();
            if (user == null)
            {
                return;
            }
            _server.RecordTimerSync(user, JsonNode.Parse(timerSync.GetRawText()));
            await Clients.OthersInGroup(user.UserId.ToString()).SendAsync("TimerSync", timerSync);
        }

        private TrackerUser CurrentUser()
        {
            var request = Context.GetHttpContext()?.Request;
            var header = request?.Headers.Authorization.ToString() ?? string.Empty;
            var token = header.StartsWith("Bearer ") ? header.Substring(7).Trim() : request?.Query["access_token"].ToString();
            return _server.UserOfToken(token);
        }
    }
}
