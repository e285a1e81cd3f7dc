/*
 * A plain ButtonsModal subtype with no behaviour of its own.
 */
using UnityEngine;

namespace Modal
{
    public class AskModal : ButtonsModal
    {
        
    }
}
