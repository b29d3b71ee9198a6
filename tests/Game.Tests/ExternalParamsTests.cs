using System.Collections.Generic;
using System.Threading;
using A2m.Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The server's external parameters after a login (the flow manager files them in SSOInfo and AccessRights),
    // and a refused login, which never gets them.
    [Collection("Engine")]
    public class ExternalParamsTests
    {
        // The flow manager as the init scene holds it, not yet awake: only its callbacks are used.
        private static GameFlowManager FlowManager()
        {
            var go = new GameObject("GameManagers");
            go.SetActive(false);
            return go.AddComponent<GameFlowManager>();
        }

        // The admin account's level reaches the field that the slash console reads; UserId keeps apart from UserID.
        [Fact]
        public void TheServersAdminLevelReachesTheConsolesAccessRights()
        {
            GameFlowManager manager = FlowManager();
            GameFlow.Manager = manager;
            manager.RegisterCallBack();
            var received = new ManualResetEventSlim();
            CharacterInfoHandler.OnExternalParamsReceivedDelegate onParams = p => received.Set();
            GameGlobals.CharacterHandler.OnExternalParamsReceived += onParams;
            try
            {
                using (var server = new ServerFixture("admin", "admin1"))
                {
                    server.LoginAsTheGameDoes(true);
                    Assert.True(received.Wait(ServerFixture.Wait));
                    Assert.Equal(UserAccessRight.ALL, GameFlow.AccessRights);
                    Assert.Equal("3", GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UserId]);
                    Assert.Equal("3", GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UserID]);   // the server sends both keys (the shop statistics read UserID)
                }
            }
            finally
            {
                GameGlobals.CharacterHandler.OnExternalParamsReceived -= onParams;
                GameFlow.Manager = null;
                GameFlow.AccessRights = UserAccessRight.ALL;
            }
        }

        // A refused launcher login is reported to analytics before its popup shows: with no external
        // parameters yet, the tracker's setup waits for them instead of throwing.
        [Fact]
        public void ARefusedLoginsErrorReportWaitsForTheExternalParameters()
        {
            GameFlow.Manager = FlowManager();
            GameGlobals.SSOInfo = new Dictionary<CharacterInfoHandler.ExternalProperties, string>();
            try
            {
                using (var server = new ServerFixture("tester", "wrong"))
                {
                    Assert.Equal("invalid user name or password", server.LoginAsTheGameDoes(false));
                    Analytics.Reporting.Error(Notifier.SECURITY_PROBLEM_ERROR);
                }
            }
            finally
            {
                GameFlow.Manager = null;
            }
        }
    }
}
