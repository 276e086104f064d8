namespace BradeZo.Model.Commu.Stream
{
    /**
     * @class:NetEvent
     * @func:网络事件
     * @param obj:发出者
     * @param mArg:带的数据
     * @return:无返回值
     * @exception:
     **/
    public delegate void NetEvent(object sender,NetEventArgs e);

    /**
     * @class:ServerNetEvent
     * @func:服务器的网络事件
     * @param obj:发出者
     * @param mArg:带的数据
     * @return:无返回值
     * @exception:
     **/
    public delegate void ServerNetEvent(object sender,ServerNetEventArgs e);

}
