/*
 * Enters a level with the combat helper that collects sync events. It then writes a loyalty record
 * from yesterday for object 44 into the session's character and sends that object's state twice.
 * The first send must bring the chest's calendar event and one wheel of loot whose item matches
 * the calendar; the second must bring no wheel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using A2m.Server;
using Xunit;

namespace Game.Tests
{
    // The town square's loyalty chest (44) against the server stand-in: opened once a day, its calendar goes on from yesterday's
    // day, and the day's item comes as a wheel of loot for the chest.
    [Collection("Engine")]
    public class LoyaltyTests
    {
        [Fact]
        public void ALoyaltyChestOpensOnceADayAndGoesOnFromYesterday()
        {
            using (var server = new ServerFixture("tester", "tester1"))
            {
                var events = new BlockingCollection<string>();
                var wheels = new BlockingCollection<string>();
                InventoryHandler.OnWheelOfLootDisplayDelegate onWheel = (looted, lootable, goId, debug) => wheels.Add(goId + ":" + looted[0].ItemId);
                Synchronizer sync = CombatTests.EnterLevel(server, events);
                GameGlobals.InventoryHandlerInfo.OnWheelOfLootDisplay += onWheel;
                try
                {
                    // yesterday's day 1 was the joke edible
                    string yesterday = DateTime.UtcNow.Date.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    // The record goes straight into the session character's JSON under the world's
                    // lock: looted holds yesterday's item and last holds yesterday's UTC date in
                    // yyyy-MM-dd.
                    lock (server.World.Lock)
                        server.World.Sessions.Single(s => s.Character != null).Character["loyalty"] = new JsonObject { ["44"] = new JsonObject { ["looted"] = new JsonArray(1747259468), ["last"] = yesterday } };
                    sync.SendState("44&23&2&i0&sZanana&i1!");
                    // Next waits for object 44's event with code 43; field 7 starts with
                    // yesterday's item, followed by today's.
                    string[] calendar = CombatTests.Next(events, "44", 43);
                    Assert.Equal("s1,1,1,1,1,1,2", calendar[6]);
                    Assert.StartsWith("s1747259468,", calendar[7]);
                    Assert.True(wheels.TryTake(out string wheel, ServerFixture.Wait));
                    // The wheel's first looted item must be the second entry of field 7, the day's
                    // item that the calendar names.
                    Assert.Equal("44:" + calendar[7].Split(',')[1], wheel);

                    sync.SendState("44&23&3&i0&sZanana&i1!");
                    // One second without a wheel counts as no second opening that day.
                    Assert.False(wheels.TryTake(out wheel, TimeSpan.FromSeconds(1)));   // once a day
                }
                finally
                {
                    GameGlobals.InventoryHandlerInfo.OnWheelOfLootDisplay -= onWheel;
                    sync.Dispose();
                }
            }
        }
    }
}
