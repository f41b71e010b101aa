using UnityEngine;

namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{
[ExecuteInEditMode]
public class KillBox : Dogbone {

}
///! @}
}
