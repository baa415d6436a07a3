using UnityEngine;

namespace Girl
{

}
