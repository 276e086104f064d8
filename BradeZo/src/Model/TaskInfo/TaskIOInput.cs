/*
 * An input port: the parameterised constructor passes name, description and the required flag to
 * TaskIO and sets the direction to Input.
 */
using System.Text.Json.Serialization;
using BradeZo.Model.Interface;

namespace BradeZo.Model.TaskInfo
{
    public class TaskIOInput:TaskIO
    {
        public TaskIOInput() :
        base()
        {

        }
        public TaskIOInput(string name,string description,bool required = true) : 
            base(name,description,required)
        {
            Direction = TaskIODirection.Input;
        }
    }
}
