namespace Life_According_to_Prineza
{
    public class score
    {
        public string Name;

        public int Score1;
        public int Score2;
    }
}
