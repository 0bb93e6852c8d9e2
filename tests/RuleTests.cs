using System;
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RuleTests
{
    class Recorder : IState
    {
        public readonly List<string> calls = new();
        public void Init() => calls.Add("Init");
        public void Enter() => calls.Add("Enter");
        public void Update() => calls.Add("Update");
        public void Exit() => calls.Add("Exit");
    }

    /// <summary>
    /// Two types are needed because the machine keys states by type.
    /// </summary>
    class First : Recorder { }
    class Second : Recorder { }

    [Fact]
    public void StateMachineRules()
    {
        var machine = new StateMachine();
        var (first, second) = (new First(), new Second());
        machine.AddState(first);
        machine.AddState(second);
        // A second state of a type already added is refused.
        Assert.Throws<ArgumentException>(() => machine.AddState(new First()));

        // Setting the current state again neither exits nor re-enters it.
        machine.SetState<First>().SetState<First>();
        Assert.Equal(new[] { "Init", "Enter" }, first.calls);

        // No state is registered under the base type, so the current one stays.
        machine.SetState<Recorder>();
        Assert.Same(first, machine.GetCurrentState());

        machine.Update();
        Assert.Equal(new[] { "Init", "Enter", "Update" }, first.calls);
        // Init runs when a state is added. Update runs only on the current state.
        Assert.Equal(new[] { "Init" }, second.calls);
    }

    [Fact]
    public void Sha256IsLowercaseHexOfUtf8Bytes()
    {
        Assert.Equal("e3b0c44298fc1c149afbf4c8996fb92427ae41e4649b934ca495991b7852b855", Protector.sha256(""));
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Protector.sha256("abc"));
        // Non-ASCII text is hashed as its UTF-8 bytes, shown as lowercase hex.
        Assert.Equal("a1003f7d04a4115711d0b48a2eaf1359ce565d2d2a6fd65098dfcffadeeef59f", Protector.sha256("héllo wörld"));
    }
}
