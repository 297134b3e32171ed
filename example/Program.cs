// The start: plays Unity's part for part 023's Mn_CommandMoveTest. It builds the scene in code,
// presses W, D, D, Z, Y one frame at a time through the stand-in Input and prints the positions.
using System;
using System.Reflection;
using TALLELIX.DesignPattern.Command;
using UnityEngine;

static class Program
{
    static void Main()
    {
        var componentGo = new GameObject("AsComponent");
        componentGo.SetActive(false);
        var component = componentGo.AddComponent<Mn_GameCommandInvoker>();
        SetField(component, "_canRedo", true, typeof(Mn_CommandInvoker<GameCommandInvoker, IGameCommand>));
        componentGo.SetActive(true);
        var wrap = new GameObject("AsGameObject").AddComponent<Mn_GameCommandInvokerWrap>();

        var go = new GameObject("CommandMoveTest");
        go.SetActive(false);
        var test = go.AddComponent<Mn_CommandMoveTest>();
        SetField(test, "_commandTrackerAsComponent", component);
        SetField(test, "_commandTrackerAsGameObject", wrap);
        go.SetActive(true);
        EngineLoop.Step();

        foreach (var key in new[] { KeyCode.W, KeyCode.D, KeyCode.D, KeyCode.Z, KeyCode.Y })
        {
            Input.SetKey(key, true);
            EngineLoop.Step();
            Input.SetKey(key, false);
            EngineLoop.Step();
            Console.WriteLine($"{key}: position {component.transform.position}");
        }
    }

    static void SetField(object target, string name, object value, Type declaringType = null) =>
        (declaringType ?? target.GetType()).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
