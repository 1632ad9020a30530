/*
 * Holds a player's slot index, score and name as a plain mutable record; the constructor sets all
 * three, so the empty-string default for the name lasts only until the constructor assigns the
 * passed value.
 */
using System;

using GarageGames.Torque.Core;
using GarageGames.Torque.Sim;
using GarageGames.Torque.T2D;
using GarageGames.Torque.MathUtil;
using GarageGames.Torque.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;


namespace RaceToLand
{
    public class PlayerScore
    {
        public PlayerScore(int index, int score, string name)
        {
            _index = index;
            _score = score;
            _name = name;
        }

        private int _index;
        public int Index
        {
            get { return _index; }
            set { _index=value; }
        }
        
        private int _score;
        public int Score
        {
            get { return _score; }
            set { _score=value; }
        }

        private string _name="";
        public string Name
        {
            get { return _name; }
            set { _name=value; }
        }
    }
}
