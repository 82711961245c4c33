// Stand-in for the Visifire charts' Title, with only the members Dorsavo uses.
namespace Visifire.Charts
{
    public class Title
    {
    }
}
