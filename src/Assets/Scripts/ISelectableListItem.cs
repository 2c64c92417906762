using Nova;

/// <summary>A list row that can be clicked.</summary>
public interface ISelectableListItem
{
    UIBlock RootBlock { get; }

    void SetupInteraction(System.Action onClick);
}
