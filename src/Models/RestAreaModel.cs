/*
 * Declares a model class that has no members.
 */
namespace Kulturjakten_Projekt.Models
{
    public class RestAreaModel
    {
    }
}
