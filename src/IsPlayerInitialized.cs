using Unity.Entities;

/// <summary>
/// Baked disabled and enabled once the local paddle has been coloured.
/// </summary>
public struct IsPlayerInitialized : IComponentData, IEnableableComponent
{
}
