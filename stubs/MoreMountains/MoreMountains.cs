// Stand-in for the MoreMountains.Tools namespace (Feel / TopDown Engine tools). The game imports
// it (InventoryView.cs, ItemDescriptionView.cs) but uses nothing from it; one blank type keeps the
// namespace present.
namespace MoreMountains.Tools
{
    public static class MMMaths { }
}
