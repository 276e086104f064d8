/***
 import '../JavaScript/Leaf.js';
 ***/
var page = {
    Window: {
        xName: 'MainWin',
        Title: '示例',
        Padding: 8,
        Child: {
            StackPanel: {
                Children: [
                    { TextBlock: { Text: '示例页面', FontSize: 16 } },
                    { Button: { Text: '确定', Width: 80, Click: function () { alert('确定'); } } }
                ]
            }
        }
    }
};

Generate(page);
