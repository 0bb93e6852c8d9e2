/// <summary>
/// Contract for player behaviour states: Init runs once, then Enter, per-frame Update and Exit
/// repeat per activation.
/// </summary>
public interface IState
{
    /// <summary>
    /// Called once on init.
    /// </summary>
    public void Init();

    /// <summary>
    /// Called whenever this state is entered.
    /// </summary>
    public void Enter();

    /// <summary>
    /// Called every Update.
    /// </summary>
    public void Update();

    /// <summary>
    /// Called whenever this state is exited.
    /// </summary>
    public void Exit();
}
