/*
 * Holds a home base's name, description and stats for each level; the constructor keeps the given
 * dictionary itself, so later changes to it show here.
 */
using System.Collections.Generic;
using Assets.Scripts.DTOs;

namespace Assets.Scripts
{
    public class HomeBase
    {
        public string Name;
        public string Desc;
        public Dictionary<byte, HomeBaseStatDTO> Stats; // by home base level

        public HomeBase(string name, string desc, Dictionary<byte, HomeBaseStatDTO> stats)
        {
            Name = name;
            Desc = desc;
            Stats = stats;
        }
    }
}
