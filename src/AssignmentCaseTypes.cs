/// <summary>
/// Kinds of assignment case, used as keys of the assignment case image database. No kind is named
/// in code; the values come from the serialized data.
/// </summary>
public enum AssignmentCaseTypes
{
}
