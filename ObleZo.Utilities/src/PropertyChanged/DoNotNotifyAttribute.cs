/*
 * An empty internal marker attribute. RealmInstalledReport puts it on its stored properties.
 */
using System;

namespace PropertyChanged
{
    internal sealed class DoNotNotifyAttribute : Attribute   {
    }
}
