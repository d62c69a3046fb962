/// <summary>
/// Configures a Spider from the root URL and depth in args, then calls Init before start.
/// </summary>
public class Program
{
    public static void Main(string[] args)
    {
        Spider spider = new Spider(new analyze_Html());
        spider.rooturl = args[0];
        spider.depth = int.Parse(args[1]);
        spider.Init();
        spider.start();
    }
}
