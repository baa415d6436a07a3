using UnityEngine;

namespace Girl
{
}
