/*
 * Database operation kinds: insert, update, delete or find, numbered zero to three.
 */
namespace ObleZo.Utilities.Enums;

public enum DbOperation
{
    Insert,
    Update,
    Delete,
    Find
}
