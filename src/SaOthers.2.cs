using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using GK2;
using StringList = System.Collections.Generic.IList<string>;

namespace GK2ShoppingList
{
}
