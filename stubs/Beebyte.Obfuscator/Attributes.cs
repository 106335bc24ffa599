// Stand-in for the Beebyte obfuscator's attributes, written from this project's callers: markers
// that keep a type's names through obfuscation; no obfuscation runs here, so they only mark.
using System;

namespace Beebyte.Obfuscator
{
    public class SkipAttribute : Attribute
    {
    }

    public class NoNeedToSkipAttribute : Attribute
    {
    }
}
