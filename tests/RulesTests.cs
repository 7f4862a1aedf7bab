/*
 * Checks mission rewards and parameters, mission status encoding, damage spread, interactive items
 * and floaters directly on plain objects, with at most a bare GameObject and no built scene. The
 * assembly attribute turns off xUnit's parallel running for the whole test assembly, so these
 * tests and the scene tests, which act on the same static engine loop and PlayerPrefs, run one at
 * a time. Tests that create GameObjects call EngineLoop.Reset first.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The rules that need no scene.
public class RulesTests
{
    static Mission.Reward NewReward(Mission.Reward.TypeCondition cond, string condParams, string rewardParams)
    {
        // Sets only the condition flags and the two parameter strings, leaving IsWon and IsClaimed
        // at their defaults.
        return new Mission.Reward { Conditions = cond, CondParams = condParams, RewardParams = rewardParams };
    }

    [Fact]
    public void RewardConditionsTextAndParams()
    {
        // Two flags are combined. CondParams holds one ';'-separated field per condition, in the
        // same order.
        var reward = NewReward(Mission.Reward.TypeCondition.Complete_In | Mission.Reward.TypeCondition.Special1,
                               "90; Land_on_the_beach", "3");
        // The 90 seconds are shown as "1:30", underscores become spaces, and each condition goes
        // on its own line.
        Assert.Equal("Complete In 1:30 or Less\nLand on the beach", reward.GetConditionsString());
        Assert.Equal(90, reward.ParseIntParam(false, 0));
        // An index past the fields returns int.MinValue. With the first argument true, field 1
        // ("Land_on_the_beach") gives float.MinValue and an empty string.
        Assert.Equal(int.MinValue, reward.ParseIntParam(false, 5));
        Assert.Equal(float.MinValue, reward.ParseFloatParam(true, 1));
        Assert.Equal(string.Empty, reward.ParseStringParam(true, 1));
    }

    [Fact]
    public void RewardClaimFlagsTextAndUnlocks()
    {
        var wings = NewReward(Mission.Reward.TypeCondition.Complete_Mission, "", "5");
        Assert.Equal("+5", wings.GetRewardText());
        int numWings;
        // A reward that is not won returns null and sets numWings to 0.
        Assert.Null(wings.ClaimRewardAndUnlocks(out numWings));     // not won: nothing to claim
        Assert.Equal(0, numWings);
        wings.IsWon = true;
        // Once won, claiming returns an empty array (no unlocks), reports the 5 wings, and sets
        // IsClaimed.
        Assert.Empty(wings.ClaimRewardAndUnlocks(out numWings));
        Assert.Equal(5, numWings);
        Assert.True(wings.IsClaimed && wings.IsWon);
        Assert.Equal("DONE", wings.GetRewardText());
        Assert.Null(wings.ClaimRewardAndUnlocks(out numWings));     // claimed once only

        // The first field is the wings count (0 here), and the following fields are unlock names.
        // HasUnlock("0") is false because the count is not treated as an unlock.
        var unlock = NewReward(Mission.Reward.TypeCondition.Complete_Mission, "", "0; C-130; ROUTE-2");
        // Only the first unlock name appears in the text.
        Assert.Equal("UNLOCK C-130", unlock.GetRewardText());
        Assert.True(unlock.HasUnlock("ROUTE-2"));
        Assert.False(unlock.HasUnlock("0"));
        // With the second argument true, the unlock names are returned while IsWon stays false.
        Assert.Equal(new[] { "C-130", "ROUTE-2" }, unlock.ClaimRewardAndUnlocks(out numWings, true));
        Assert.False(unlock.IsWon);                                 // skipping claims the unlocks, not the reward
        unlock.IsWon = true;
        Assert.Equal("C-130 UNLOCKED", unlock.GetRewardText());
    }

    [Fact]
    public void MsParamValuesAndMultilineValues()
    {
        var mp = new Mission.MsParam(Mission.MsTypeParam.SetInFlight, "250.5; 0.8 | 3:4");
        // ';', '|' and ':' all separate values, giving four floats from one string.
        Assert.Equal(new[] { 250.5f, 0.8f, 3f, 4f }, mp.ParseMultipleFloatValues());
        // A field that is not a number ("x") becomes 0.
        Assert.Equal(new[] { 7, 0 }, mp.ParseMultipleIntValues("7 x"));
        Assert.Equal(250.5f, new Mission.MsParam(Mission.MsTypeParam.None, "250.5").ParseFloatValue());

        var route = new Mission.MsParam(Mission.MsTypeParam.RoutePoints, "1; Forward\r\n2; Reverse; 5\r\n3; Stop");
        // Lines separated by "\r\n" become list items. A single line gives a one-item list.
        Assert.Equal(new List<string> { "1; Forward", "2; Reverse; 5", "3; Stop" }, route.SplitMultilineValues());
        Assert.Equal(new List<string> { "1; Forward" }, new Mission.MsParam(Mission.MsTypeParam.RoutePoints, "1; Forward").SplitMultilineValues());
    }

    [Fact]
    public void MsObjLocationAndParams()
    {
        var obj = new Mission.MsObj(7, "aircraft", 2);
        Vector3 pos, eulers;
        // A new object has no location yet, so parsing fails.
        Assert.False(obj.ParseLocation(out pos, out eulers));
        obj.EncodeLocation(new Vector3(1.234f, -20f, 300.5f), new Vector3(0f, 270f, 5f));
        Assert.True(obj.ParseLocation(out pos, out eulers));
        // Encoding keeps two decimals, so 1.234 comes back as 1.23.
        Assert.Equal(new Vector3(1.23f, -20f, 300.5f), pos);
        Assert.Equal(new Vector3(0f, 270f, 5f), eulers);

        obj.Params.Add(new Mission.MsParam(Mission.MsTypeParam.UserControlled, "1"));
        obj.Params.Add(new Mission.MsParam(Mission.MsTypeParam.Livery, "2"));
        obj.Params.Add(new Mission.MsParam(Mission.MsTypeParam.UserControlled, "0"));
        // FindParam returns the index of the first match, or −1 when none matches.
        Assert.Equal(1, obj.FindParam(Mission.MsTypeParam.Livery));
        Assert.Equal(-1, obj.FindParam(Mission.MsTypeParam.AIParams));
        var found = obj.FindParams(Mission.MsTypeParam.UserControlled);
        Assert.Equal(2, found.Count);
        // FindParams lists the indices of all matches, here 0 and 2, and returns null rather than
        // an empty list when none matches.
        Assert.Equal(2, found[1]);
        Assert.Null(obj.FindParams(Mission.MsTypeParam.AIParams));
        // The copying constructor keeps all three params.
        Assert.Equal(3, new Mission.MsObj(8, obj).Params.Count);
    }

    [Fact]
    public void MissionStatusRoundTrip()
    {
        EngineLoop.Reset();
        var mission = new GameObject("mission").AddComponent<Mission>();
        mission.Rewards = new[] { NewReward(0, "", "1"), NewReward(0, "", "2"), NewReward(0, "", "3") };
        mission.LockStatus = LockState.Unlocked;
        // With no reward won, the status byte equals the lock state's value.
        Assert.Equal((byte)LockState.Unlocked, mission.EncodeMissionStatus());

        mission.LockStatus = LockState.LAST;
        mission.Rewards[0].IsWon = true;
        mission.Rewards[2].IsWon = true;
        // Encoded with LAST and rewards 0 and 2 won. The flags are then scrambled so that decoding
        // must restore them from the byte alone.
        byte status = mission.EncodeMissionStatus();
        mission.Rewards[0].IsWon = false;
        mission.Rewards[1].IsWon = true;
        mission.Rewards[2].IsWon = false;
        mission.DecodeMissionStatus(status);
        // LAST does not come back as LAST: the decoded state is CanGoNext.
        Assert.Equal(LockState.CanGoNext, mission.LockStatus);
        Assert.True(mission.Rewards[0].IsClaimed);
        Assert.False(mission.Rewards[1].IsWon);
        // The rewards won at encoding come back claimed, and reward 1, won only after encoding, is
        // cleared.
        Assert.True(mission.Rewards[2].IsClaimed);
    }

    [Fact]
    public void DamageAffectsSecondaryParts()
    {
        // Full damage reaches any part, and a wing or the back reaches its own sub-part.
        Assert.True(Damageable.DamageData.IsAffectingSecondary(Damageable.DamageType.Full, Damageable.DamageType.Engine2));
        Assert.True(Damageable.DamageData.IsAffectingSecondary(Damageable.DamageType.LeftWing, Damageable.DamageType.LeftWingTip));
        Assert.True(Damageable.DamageData.IsAffectingSecondary(Damageable.DamageType.Back, Damageable.DamageType.Tail));
        Assert.False(Damageable.DamageData.IsAffectingSecondary(Damageable.DamageType.LeftWing, Damageable.DamageType.RightWingTip));
        // The rule does not apply across sides or in reverse: a tip does not reach its wing.
        Assert.False(Damageable.DamageData.IsAffectingSecondary(Damageable.DamageType.LeftWingTip, Damageable.DamageType.LeftWing));
    }

    [Fact]
    public void InteractiveItemInitAndRay()
    {
        EngineLoop.Reset();
        // Container at (10, 0, 0) with a sphere at local y 1 and radius 0.5, so the sphere's
        // center is at world (10, 1, 0).
        var container = new GameObject("door").transform;
        container.position = new Vector3(10f, 0f, 0f);
        var item = new PersonInteraction.InteractiveItem
        {
            Params = "Pilot_door:2:1", ItemType = PersonInteraction.TypeItem.Door, Container = container,
            Spheres = new[] { new Vector4 { y = 1f, w = 0.5f } }
        };
        item.Init();
        Assert.Equal("Pilot door", item.Params);
        Assert.Equal(new[] { 2, 1 }, item.Values);
        Assert.Equal(PersonInteraction.CategoryItem.Door, item.ItemCateg);
        // A Door item gets the Border area, which is matched both from outside and through the
        // Border flag, but not from inside the cockpit.
        Assert.Equal(PersonInteraction.TypeArea.Border, item.AreaType);

        Vector3 eye = new Vector3(5f, 1.2f, 0f);
        // From (5, 1.2, 0) the ray passes 0.2 m from the center, within the radius, and returns
        // the 5 m distance to it.
        Assert.Equal(5f, item.CheckRay(eye, Vector3.right, PersonInteraction.TypeArea.Outside | PersonInteraction.TypeArea.OutOfCockpit, 10f), 3);
        Assert.Equal(-1f, item.CheckRay(eye, Vector3.right, PersonInteraction.TypeArea.Inside | PersonInteraction.TypeArea.InCockpit, 10f));
        Assert.Equal(-1f, item.CheckRay(eye, Vector3.right, PersonInteraction.TypeArea.Border, 4f));   // too far
        Assert.Equal(-1f, item.CheckRay(eye, -Vector3.right, PersonInteraction.TypeArea.Border, 10f));   // behind
        // One metre higher, at 2.2, the ray passes 1.2 m from the center and misses.
        Assert.Equal(-1f, item.CheckRay(eye + Vector3.up, Vector3.right, PersonInteraction.TypeArea.Border, 10f));
    }

    [Fact]
    public void FloaterVolumesAndSinking()
    {
        EngineLoop.Reset();
        var box = new GameObject("floater").transform;
        box.localScale = new Vector3(2f, 1f, 4f);
        var floater = new Floatable.Floater { Trans = box, SinkRate = 0.5f };
        floater.Init();
        // Extents are half the scale: (2, 1, 4) gives (1, 0.5, 2). The whole box holds 2 × 1 × 4 =
        // 8.
        Assert.Equal(new Vector3(1f, 0.5f, 2f), floater.Extents);
        // √20 = √(2² + 4²), the diagonal of the 2 by 4 footprint. At half of it, the underwater
        // volume is 4, half the box.
        float section = 0.5f * Mathf.Sqrt(20f);
        Assert.Equal(4f, floater.GetUnderwaterVolume(section), 3);
        // Five times that argument is capped at the full 8.
        Assert.Equal(8f, floater.GetUnderwaterVolume(section * 5f), 3);    // never more than the box
        floater.RefreshSinking(1f);
        // RefreshSinking(1) with SinkRate 0.5 halves the result at the same argument, from 4 to 2.
        // RefreshSinking(−1) restores 4.
        Assert.Equal(2f, floater.GetUnderwaterVolume(section), 3);
        floater.RefreshSinking(-1f);
        Assert.Equal(4f, floater.GetUnderwaterVolume(section), 3);
        floater.Disabled = true;
        Assert.True(floater.Disabled);
    }
}
