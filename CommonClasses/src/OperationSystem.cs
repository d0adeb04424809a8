/*
 * Declares the class OperationSystem, which has no members.
 */
namespace CommonClasses;

class OperationSystem
{
}
