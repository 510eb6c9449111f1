// Script steps with a user: the questionnaire (addquestion/clearquestions/startquestionnaire answered through
// the scene's PopupChoice), ScriptQueueSender's queued commands, and steps whose target is not in the site.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Script tests that run against the site the SiteTest base builds; each test calls ReadySite
/// first, then drives scripts and checks properties, alarms, the popup and the log.
/// </summary>
public class ScriptQuestionTests : SiteTest
{
    /// <summary>
    /// Waits up to 30 for "Dynamic Object Base" to exist with at least five Identity children and
    /// for StartScriptFramed to return true, then clears VRCameraState.VREnabled.
    /// </summary>
    void ReadySite()
    {
        StartClient("ardi-admin");
        GameObject Base = null;
        // Base is assigned inside the lambda, and the && stops GetComponentsInChildren from being
        // called while Find still returns null.
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && StartScriptFramed(), 30), "site not built");
        VRCameraState.VREnabled = false;
    }

    static string Heading(PopupChoice P)
    {
        // First throws if no child Text is named "Heading", so a popup without one fails the test
        // instead of giving null.
        return P.GetComponentsInChildren<Text>().First(t => t.name == "Heading").text;
    }

    [Fact]
    public void QuestionnaireAsksEachQuestionAndKeepsTheAnswersInTheScript()
    {
        ReadySite();
        // The first question is added and then cleared, so only the two later questions are asked;
        // correctanswer 0 and 1 mark Tank A and P-2 as right.
        ScriptSystem2 S = ScriptSystem2.Run(null, "<script><addquestion question=\"Old\" answers=\"x,y\"/><clearquestions/>"
            + "<addquestion question=\"Which tank is hotter?\" answers=\"Tank A,Tank B\" correctanswer=\"0\" index=\"hot\"/>"
            + "<addquestion question=\"Which pump?\" answers=\"P-1,P-2\" correctanswer=\"1\" index=\"pump\"/>"
            + "<startquestionnaire showscore=\"true\"/><comment text=\"after\"/></script>");
        PopupChoice P = Questionnaire.Instance.Popup;
        Assert.True(RunUntil(() => P.gameObject.activeSelf && Heading(P) == "Which tank is hotter?", 10), "first question not shown");
        Assert.Equal(new[] { "Tank A", "Tank B" }, P.Items);   // the cleared question is gone
        Assert.Equal(2, P.GetComponentsInChildren<PopupChoiceButton>().Count(b => b.gameObject.activeSelf));
        // Pressing index 0 twice answers Tank A (right) and then P-1 (wrong, as correctanswer is
        // 1), which gives 1 out of 2.
        P.ButtonPressed(0, "");   // right
        Assert.Equal("Which pump?", Heading(P));
        P.ButtonPressed(0, "");   // wrong
        Assert.StartsWith(Questionnaire.Instance.FinishString + "\nYou scored 1 out of 2", Heading(P));
        Assert.True(Questionnaire.Running);   // the score waits for its Ok
        // The condition is always false, so this only lets half a second pass, and the comment
        // after startquestionnaire must still not have run.
        RunUntil(() => false, 0.5);
        Assert.DoesNotContain(log, l => l.Contains("after"));
        P.ButtonPressed(0, "");
        Assert.True(RunUntil(() => !Questionnaire.Running && log.Any(l => l.Contains("Stopping Questionnaire")), 5), "questionnaire did not end");
        // Each chosen answer text is kept in the script's Properties under its question's index
        // attribute.
        Assert.Equal("Tank A", S.Properties["hot"]);
        Assert.Equal("P-1", S.Properties["pump"]);
        Assert.False(P.gameObject.activeSelf);
    }

    [Fact]
    public void QueueSenderRunsItsCommandAndBroadcastsNothingUnconnected()
    {
        ReadySite();
        ScriptQueueSender Q = new GameObject("Sender").AddComponent<ScriptQueueSender>();
        Q.Command = "setproperty";
        Q.Parameters = new System.Collections.Generic.List<ScriptQueueSender.ScriptParameter> {
            new ScriptQueueSender.ScriptParameter { Parameter = "target", Value = "Tank A.Temperature" },
            new ScriptQueueSender.ScriptParameter { Parameter = "amount", Value = "42" } };
        // ProcessScript puts setproperty on ScriptQueue; the wait checks that it ran, and the next
        // line checks that the queue then emptied.
        Q.ProcessScript();
        Assert.True(RunUntil(() => InteractionSystem.GetProp("Tank A.Temperature").Value == "42", 5), "queued command not run");
        Assert.Empty(ScriptQueue.Instance.Queue);
        // A different amount means a local run of the broadcast would show as 43.
        Q.Parameters[1].Value = "43";
        Q.BroadcastScript();   // no collaboration server in the site: the message is dropped, not run here
        Assert.Empty(ScriptQueue.Instance.Queue);
        // One second passes, so a delayed local run would have changed the value by now.
        RunUntil(() => false, 1);
        Assert.Equal("42", InteractionSystem.GetProp("Tank A.Temperature").Value);
    }

    [Fact]
    public void StepsWithMissingTargetsRaiseAnAlarmAndTheScriptGoesOn()
    {
        ReadySite();
        AlarmManager A = DataCore.GetCore().GetComponent<AlarmManager>();
        // Seven steps target the missing "No Tank"; the final comment shows whether the script got
        // past all of them.
        ScriptSystem2.Run(null, "<script><focus target=\"/No Tank\"/><hide target=\"/No Tank\"/><highlight target=\"/No Tank\"/>"
            + "<setproperty target=\"No Tank.Temperature\" amount=\"1\"/><movecamera target=\"No Tank\"/><fade target=\"/No Tank\"/>"
            + "<setposition target=\"/No Tank\" position=\"1,1,1\"/><comment text=\"reached the end\"/></script>");
        ScriptSystemNewUI UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        // The caption shows the last comment only if every earlier step ended or was skipped.
        Assert.True(RunUntil(() => UI.Caption.text == "reached the end", 10), "script stopped at a missing target");
        // one alarm a step, in order; setproperty on an unknown property sets nothing and says nothing
        Assert.Equal(new[] { "/No Tank", "/No Tank", "/No Tank", "No Tank", "/No Tank", "/No Tank" },
            A.CurrentAlarms.Select(a => a.Name.Replace("Unable to locate asset: ", "")).ToArray());
    }
}
