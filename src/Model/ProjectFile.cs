/*
 * Holds the project rules in one settable static slot, which is null until assigned.
 */
namespace Zaldaren.Model;

public abstract class ProjectRules;

public static class ProjectFile
{
    public static ProjectRules? ProjectRules { get; set; }
}
