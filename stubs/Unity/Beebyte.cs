// Stand-in for the Beebyte Obfuscator: only its [Skip] attribute, which has no effect here.
using System;

namespace Beebyte.Obfuscator
{
    public class SkipAttribute : Attribute { }
}
