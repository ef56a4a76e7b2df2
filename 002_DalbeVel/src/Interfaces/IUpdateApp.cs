namespace DalbeVel.Interfaces;

public interface IUpdateApp
{
    /// <summary>Installs a newer build when the update server has one; says what it did or why not.</summary>
    Task<string> CheckUpdate();
}
