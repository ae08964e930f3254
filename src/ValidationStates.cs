/*
 * Three validation states, with not validating as the zero default.
 */
namespace Lormera.Components;

public enum ValidationStates
{
    DoNotValidate = 0,
    Valid = 1,
    Invalid = 2,
}
