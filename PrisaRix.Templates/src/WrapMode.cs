/*
 * Wrapping modes; Wrap aliases CharacterWrap, so the two compare equal.
 */
namespace PrisaRix.Templates;
public enum WrapMode
{
    NoWrap,
    CharacterWrap,
    Wrap = CharacterWrap
}
