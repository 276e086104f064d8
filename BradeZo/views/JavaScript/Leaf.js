// Leaf.js: the controls of the Leaf pages (PagesDictionary, Samples). A page is a nested object:
// each key names a control and its value holds the control's properties; Child holds one control,
// Children a list of them. Generate(page) builds it into the document.
// The shell's page editor reads this file for its completions (LeafDataStruct.SyntaxAnalysis):
// enums are the column-zero "var Name = {" blocks, controls the functions named on a
// "Name.CreateCount = 0;" line, with their "Property(self, ...)" and "this.Name = function (...)"
// lines; the other column-zero functions are global functions.

var SizeEnum = {
    Auto: 'auto',
    Fill: '100%'
};

var OrientationEnum = {
    Vertical: 'Vertical',
    Horizontal: 'Horizontal'
};

var Transparent = 'transparent';

function Property(self, name, accessor, comment) {
    Object.defineProperty(self, name, { get: accessor.get, set: accessor.set, enumerable: true });
}

function ToCss(value) {
    return typeof value === 'number' ? value + 'px' : value;
}

function Create(name, settings) {
    var control = new window[name]();
    for (var key in settings) {
        if (key === 'Child') {
            for (var childName in settings.Child) control.Add(Create(childName, settings.Child[childName]));
        } else if (key === 'Children') {
            settings.Children.forEach(function (item) { for (var itemName in item) control.Add(Create(itemName, item[itemName])); });
        } else if (key === 'xName') {
            control.Element.id = settings.xName;
            window[settings.xName] = control;
        } else {
            control[key] = settings[key];
        }
    }
    return control;
}

function Generate(page) {
    for (var name in page) document.body.appendChild(Create(name, page[name]).Element);
}

function Control() {
    var self = this;
    self.Element = document.createElement('div');
    Property(self, 'Width', { get: function () { return self.Element.style.width; }, set: function (v) { self.Element.style.width = ToCss(v); } }, '宽度');
    Property(self, 'Height', { get: function () { return self.Element.style.height; }, set: function (v) { self.Element.style.height = ToCss(v); } }, '高度');
    Property(self, 'Margin', { get: function () { return self.Element.style.margin; }, set: function (v) { self.Element.style.margin = ToCss(v); } }, '外边距');
    Property(self, 'Padding', { get: function () { return self.Element.style.padding; }, set: function (v) { self.Element.style.padding = ToCss(v); } }, '内边距');
    Property(self, 'Background', { get: function () { return self.Element.style.background; }, set: function (v) { self.Element.style.background = v; } }, '背景');
    Property(self, 'Foreground', { get: function () { return self.Element.style.color; }, set: function (v) { self.Element.style.color = v; } }, '前景');
    Property(self, 'FontSize', { get: function () { return self.Element.style.fontSize; }, set: function (v) { self.Element.style.fontSize = ToCss(v); } }, '字号');
    Property(self, 'Visible', { get: function () { return self.Element.style.display !== 'none'; }, set: function (v) { self.Element.style.display = v ? '' : 'none'; } }, '可见');
}
Control.CreateCount = 0;

function Container() {
    Control.call(this);
    var self = this;
    this.Add = function (child) {
        self.Element.appendChild(child.Element);
    };
    this.Clear = function () {
        self.Element.innerHTML = '';
    };
}
Container.CreateCount = 0;

function Window() {
    Container.call(this);
    var self = this;
    Property(self, 'Title', { get: function () { return document.title; }, set: function (v) { document.title = v; } }, '标题');
}
Window.CreateCount = 0;

function StackPanel() {
    Container.call(this);
    var self = this;
    self.Element.style.display = 'flex';
    self.Element.style.flexDirection = 'column';
    Property(self, 'Orientation', { get: function () { return self.Element.style.flexDirection === 'row' ? 'Horizontal' : 'Vertical'; }, set: function (v) { self.Element.style.flexDirection = v === 'Horizontal' ? 'row' : 'column'; } }, '方向');
}
StackPanel.CreateCount = 0;

function TextBlock() {
    Control.call(this);
    var self = this;
    Property(self, 'Text', { get: function () { return self.Element.textContent; }, set: function (v) { self.Element.textContent = v; } }, '文本');
}
TextBlock.CreateCount = 0;

function Button() {
    Control.call(this);
    var self = this;
    self.Element = document.createElement('button');
    Property(self, 'Text', { get: function () { return self.Element.textContent; }, set: function (v) { self.Element.textContent = v; } }, '文本');
    Property(self, 'Click', { get: function () { return self.Element.onclick; }, set: function (v) { self.Element.onclick = v; } }, '点击');
}
Button.CreateCount = 0;
