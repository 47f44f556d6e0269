/*
 * Declares an empty class with no members.
 */
namespace Valmebex.Data
{
    class ValmebexProjectType
    {
    }
}
