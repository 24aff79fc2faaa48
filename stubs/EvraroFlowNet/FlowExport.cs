// 替身（stand-in）：EvraroFlowNet 流程图渲染器无法获得，此文件只是让 getimg 能运行的简单替身，
// 不是真正的流程图：白底图片上逐行写出 modelIndex 和流程定义的文字。
using System;
using System.Linq;
using System.Text.RegularExpressions;
using SkiaSharp;

namespace EvraroFlowNet.OutPut
{
    public class FlowExport
    {
        private readonly string definition;

        public FlowExport(string definition, bool draw)
        {
            this.definition = definition ?? "";
        }

        /// <summary>
        /// 白底图片，首行为json中的modelIndex，其后为流程定义各行；行距取fontRowSpace
        /// </summary>
        public SKBitmap ExportImage(string json, string fontSpace, string fontRowSpace)
        {
            string modelIndex = Regex.Match(json, @"modelIndex:\s*'([^']*)'").Groups[1].Value;
            string[] lines = new[] { modelIndex }.Concat(definition.Replace("\r", "").Split('\n')).ToArray();
            int rowSpace = int.TryParse(fontRowSpace, out int space) && space > 0 ? space : 20;
            using SKFont font = new SKFont { Size = 14 };
            using SKPaint paint = new SKPaint { Color = SKColors.Black };
            int width = (int)Math.Ceiling(lines.Max(line => font.MeasureText(line))) + 20;
            SKBitmap bitmap = new SKBitmap(Math.Max(width, 100), rowSpace * lines.Length + 20);
            using SKCanvas canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.White);
            for (int i = 0; i < lines.Length; i++)
            {
                canvas.DrawText(lines[i], 10, 10 + rowSpace * (i + 1), font, paint);
            }
            return bitmap;
        }
    }
}
