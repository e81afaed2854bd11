/*
 * Supplies the tag manager container identifier as a string.
 */
namespace OfficeSuite.TagManager.MsTagManager.Containers;

public interface ITagManagerContainerIdProvider
{
    string GetContainerId();
}
