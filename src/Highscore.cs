/*
 * Holds one high-score entry (name, level and score) and writes or reads it in binary. Load must
 * read the fields in the order Save writes them: two strings and then a 32-bit integer.
 */
namespace RaceToLand
{
    public class Highscore
    {
        private string _name;
        private string _level;
        private int _score;
        
        public Highscore()
        {
        }

        public Highscore(string name, string level, int score)
        {
            _name = name;
            _level = level;
            _score = score;

        }

        public string Name { get { return _name; } set { _name = value; } }
        public string Level { get { return _level; } set { _level = value; } }
        public int Score { get { return _score; } set { _score = value; } }

        /// <summary>
        /// BinaryWriter writes each string with a length prefix. Name and Level must be non-null,
        /// because Write(string) rejects null.
        /// </summary>
        public void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(_name);
            writer.Write(_level);
            writer.Write(_score);
        }
        public void Load(System.IO.BinaryReader reader)
        {
            _name = reader.ReadString();
            _level = reader.ReadString();
            _score = reader.ReadInt32();
        }
        

    }
}
