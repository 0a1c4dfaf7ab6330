/*
 * Adds no members, so it is exactly VisitorCompetenceListModel under another type name.
 */
namespace QuameNex.Access684.Model
{
    public class EmpCompetenceListForVisitorModel : QuameNex.Model.Visitor.VisitorCompetenceListModel
    {
    }
}
