public class EnemyConfig
{
    public int Id;//敌人ID
    public double Health;//生命值
    public double Time;//坐标点个数默认为0
    public int Path;//路径的id
}
