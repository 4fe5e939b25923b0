/*
 * Adds no members of its own and inherits everything from Chronos.Example.ExampleBaseBehaviour.
 */
using Assets.Scripts.Game.Behaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Controllers
{
    public class CharacterTimeController : Chronos.Example.ExampleBaseBehaviour
    {
    }
}
