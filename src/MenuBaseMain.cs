/// <summary>
/// Base of the main menus.
/// </summary>
public abstract class MenuBaseMain : MenuBase
{
}
