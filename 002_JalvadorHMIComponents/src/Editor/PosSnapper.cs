using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace Jalvador.HMIComponents.Editor
{
	/// <summary>
	/// Выполняет схватывание (привязку) позиционируемых объектов к богатому границами окружению.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
	public class PosSnapper
	{
		#region internal enums

		/// <summary>
		/// Задает объекты выравнивания.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2217:DoNotMarkEnumsWithFlags"), Flags]
		public enum Side:uint
		{
			/// <summary>
			/// Выравнивание по горизонтальной оси, т. е. мы будем схватываться по вертикальной линии (определенной интервалом значений по Y).
			/// </summary>
			Vertical = 0x01,
			/// <summary>
			/// Выравнивание по вертикальной оси, т. е. мы будем схватываться по горизонтальной линии (определенной интервалом значений по X). 
			/// </summary>
			Horizontal = 0x02,
			/// <summary>
			/// Выравнивание выполняется по обеим осям координат. Т. е. объект схватывается по углам.
			/// </summary>
			Any = Horizontal | Vertical
		}

		/// <summary>
		/// Определяет. какие точки принимаются к вниманию при схватывании.
		/// </summary>
		public enum RectAnchor
		{
			/// <summary>
			/// Схватывание выполняется только противоположными краями объекта (если, скажем, выранивается по горизонтали, то по левому по правому).
			/// </summary>
			SidesOnly,
			/// <summary>
			/// Выполняется схватывание как краев, так и центра объекта.
			/// </summary>
			SidesAndCenter,
			/// <summary>
			/// Схватывание выполняется одной единственной точкой - либо слева-сверху, либо справа-снизу с учетом параметра <see cref="Side"/> передаваемого в метод схватывания.
			/// </summary>
			Point
		}

		#endregion

		#region Attributes

		// в пиксилах
		private const int _sensitivity = 8;
		/// <summary>
		/// A line already snapped to is kept up to 16 px away, while a new line snaps only within 8
		/// px.
		/// </summary>
		private const int _sensitivityOutOfRange = _sensitivity * 2;
		/// <summary>
		/// Определяет зону в пикселах, в которой должен находиться передвигаемый объект
		/// для того, чтобы он привязался к более дальнему объекту. Т. е. если объект, к которому привязываемся,
		/// находится ближе чем <see cref="SearchRangle"/>, привязка не произойдет.
		/// </summary>
		public const int SearchRangle = 20;

		/// <summary>
		/// Бесконечно большое значение для использования в качестве ширины или высоты <see cref="Rectangle"/>. Позволяет привязываться сразу ко всем линиям на уровне. Например,
		/// метод схватывания, которому передается Rectangle(0, 100, 1073741823, 1073741823) с параметром <see cref="Side.Horizontal"/> будет фиксировать все линии, находящиеся на Y==100.
		/// </summary>
		public const int InfiniteRangle = Int32.MaxValue / 2;

		private Control _owner;
		private Line[] _vlines, _hlines;
		private Line _lastSnapV, _lastSnapH;
		private Line.Nature _lastSnapSideV = Line.Nature.Edge1, _lastSnapSideH = Line.Nature.Edge1;

		private int _iteration;
		#endregion

		#region .ctor
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PosSnapper"/>.
		/// </summary>
		/// <param name="owner">Контрол, в котором выполняется пересчет линий и вызов схватывания.</param>
		public PosSnapper(Control owner)
		{
			_owner = owner;
		}
		#endregion

		/// <summary>
		/// Инициализирует параметры схватывания объектов.
		/// </summary>
		/// <param name="objects">
		///	Список объектов, с которыми будет выполняться выравнивание (схватывание).
		/// </param>
		public void Initialize(Rectangle[] objects)
		{
			// Three lines per rectangle on each axis. Example: Rectangle(10, 20, 30, 40) gives
			// vertical lines x=10, 40 and 25 over y 20..60, and horizontal lines y=20, 60 and 40
			// over x 10..40. Centers use integer division.
			_vlines = new Line[objects.Length*3]; // крайние 2 линии и центральная
			_hlines = new Line[objects.Length*3]; // крайние 2 линии и центральная

			int vI = 0;
			foreach (Rectangle r in objects)
			{
				_vlines[vI] = new Line(r.Left, r.Top, r.Bottom, Line.Nature.Edge1);
				_hlines[vI] = new Line(r.Top, r.Left, r.Right, Line.Nature.Edge1);
				vI++;
				_vlines[vI] = new Line(r.Right, r.Top, r.Bottom, Line.Nature.Edge2);
				_hlines[vI] = new Line(r.Bottom, r.Left, r.Right, Line.Nature.Edge2);
				vI++;
				_vlines[vI] = new Line((r.Right + r.Left) / 2, r.Top, r.Bottom, Line.Nature.Center);
				_hlines[vI] = new Line((r.Top + r.Bottom) / 2, r.Left, r.Right, Line.Nature.Center);
				vI++;
			}
		}

		/// <summary>
		/// Выполняет кватывание границ объектов.
		/// </summary>
		/// <param name="b1">Левый край.</param>
		/// <param name="b2">Центр.</param>
		/// <param name="b3">Правый край.</param>
		/// <param name="c1">Верхний предел</param>
		/// <param name="c2">Нижний предел</param>
		/// <param name="lines">Линии выравнивания</param>
		/// <param name="returnExactMatch">Следует ли возвращать линию, точно совпавшую с границей объекта.</param>
		/// <param name="searchRange">Дистанция локации, в которой выполняется поиск объекта.</param>
		/// <param name="move">Возвращает смещение объекта, требующееся для выравнивания.</param>
		/// <param name="snapped">Возвращает роль объекта (выйняти только различие, с какой стороны объекта произошло выравнивание).</param>
		/// <returns>Объект, приближение к которому вызвало выравнивание.</returns>
		private static Line Snap(int b1, int b2, int b3, int c1, int c2, Line[] lines, bool returnExactMatch, int searchRange, out int move, out Line.Nature snapped)
		{
			// With no lines nothing snaps: zero move and a null result.
			if (lines == null || lines.Length == 0)
			{
				move = 0;
				snapped = Line.Nature.Edge1;
				return null;
			}

			Line winner = null, exactWinner = null;
			Line.Nature
					winnerSide = Line.Nature.Edge1,
					exactWinnerSide = Line.Nature.Edge1;
			// Starting at sensitivity + 1 means only lines within 8 px can win.
			int closest = _sensitivity + 1, closestMove = 0;

			foreach (Line l in lines)
			{
				// A null entry ends the scan. A line is a candidate when either end of the
				// object's span lies in the line's span widened by searchRange, or when an end of
				// the line lies inside the object's span. Example: c1=100, c2=200, searchRange 20
				// accepts spans touching [80, 220).
				if (l == null) break;
				
				// о каком диапазоне речь
				int minLim = l._c1 - searchRange, maxLim = l._c2 + searchRange;

				// если объект попадает в такой диапазон по вертикали
				if ( (minLim <= c1 && c1 < maxLim) || (minLim <= c2 && c2 < maxLim) ||
							(c1 <= l._c1 && l._c1 < c2) || (c1 <= l._c2 && l._c2 < c2))
				{
					// если мы попадаем в линию левым краем первичного (b1) прямоугольника
					int diff = l._base - b1;
					int absDiff = Math.Abs(diff);
					// Edge1 replaces the current winner only when strictly closer. Center and
					// Edge2 also replace it at equal distance. On a tie, Edge2 beats Center, which
					// beats Edge1.
					if (closest > absDiff)
					{
						closest = absDiff;
						winner = l;
						closestMove = diff;
						winnerSide = Line.Nature.Edge1;
					}
					// другим краем
					diff = l._base - b2;
					absDiff = Math.Abs(diff);
					if (closest >= absDiff)			// !!!! >=
					{
						closest = absDiff;
						winner = l;
						closestMove = diff;
						winnerSide = Line.Nature.Center;
					}
					// другим краем
					diff = l._base - b3;
					absDiff = Math.Abs(diff);
					if (closest>=absDiff)
					{
						closest = absDiff;
						winner = l;
						closestMove = diff;
						winnerSide = Line.Nature.Edge2;
					}
				}
				else if (returnExactMatch)
				{
					// Out-of-range exact coincidences count only when returnExactMatch is set. The
					// last one found is used, with zero move, and only if no in-range line came
					// within 8 px.
					if (b1 == l._base)
					{
						exactWinner = l;
						exactWinnerSide = Line.Nature.Edge1;
					}
					else if (b2 == l._base)
					{
						exactWinner = l;
						exactWinnerSide = Line.Nature.Center;
					}
					else if (b3 == l._base)
					{
						exactWinner = l;
						exactWinnerSide = Line.Nature.Edge2;
					}
				}
			}

			if (winner == null)
			{
				winner = exactWinner;
				move = 0;
				snapped = exactWinnerSide;
			}
			else
			{
				move = closestMove;
				snapped = winnerSide;
			}
			return winner;
		}

		/// <summary>
		///	Выполняет выравнивание выбранной точки (либо прямоугольника) с
		///	объектами вокруг.
		/// </summary>
		/// <param name="topleft">Левый верхний угол прямоугольника, 
		///	для которого следует выполнить схватывание. Возвращает скорректированную позицию.</param>
		/// <param name="rectSize">Размер прямоугольника.</param>
		/// <param name="anchor">Определяет, как интерпретируется точка <paramref name="topleft"/>.</param>
		/// <param name="tagretSide">Определяет, какие стороны объекта отслеживаются на предмет схватывания.</param>
		/// <param name="searchRange">Диапазон, в пределах которого выполняется поиск объектов.</param>
		public void SnapRect(ref Point topleft, Size rectSize, RectAnchor anchor, int searchRange, Side tagretSide)
		{
			// Exact matches are accepted only on the first SnapRect call of this instance.
			// Initialize does not reset _iteration.
			bool returnExactMatch = _iteration++ == 0;
			// Without SidesAndCenter the center is Int32.MinValue / 2, far from any line, so it
			// never snaps. The halving keeps line minus coordinate from overflowing.
			int
			//центр по горизонтали
				sxc = anchor == RectAnchor.SidesAndCenter ? topleft.X + rectSize.Width / 2 : Int32.MinValue / 2,
				//центр по вертикали
				syc = anchor == RectAnchor.SidesAndCenter ? topleft.Y + rectSize.Height / 2 : Int32.MinValue / 2,
				moveX = 0, moveY = 0;
			Line.Nature
					horizSnap = Line.Nature.Edge1,
					vertSnap = Line.Nature.Edge1;

			// вертикальные линии сравниваем с горизонтальными координатами
			if ((tagretSide & Side.Vertical) == Side.Vertical)
			{
				// With RectAnchor.Point the far edge is disabled the same way, so only the
				// top-left point snaps.
				int left = topleft.X,
						right = anchor == RectAnchor.Point ? Int32.MinValue / 2 : topleft.X + rectSize.Width;
				Line vline = Snap(left, sxc, right,
					topleft.Y, topleft.Y + rectSize.Height,
					_vlines, returnExactMatch, searchRange, out moveX, out vertSnap);
				// Sticky snap. When no line is within 8 px, the previous line is kept if the same
				// side is within 16 px. Example: Edge1 at x=100 and left=112 gives a move of -12
				// and the object stays snapped. Left=120 gives -20 and the line is released.
				if (vline == null)
				{
					/* если мы в горизонтальном диапазоне вертикальной линии, то фиксируемся по последней, несмотря на то. что линии нет */
					if (_lastSnapV != null)
					{
						int moveLast = 0;
						switch (_lastSnapSideV)
						{
							case Line.Nature.Edge1:
								moveLast = _lastSnapV._base - left;
								break;
							case Line.Nature.Center:
								moveLast = _lastSnapV._base - sxc;
								break;
							case Line.Nature.Edge2:
								moveLast = _lastSnapV._base - right;
								break;
						}

						if (Math.Abs(moveLast) <= _sensitivityOutOfRange)
						{
							moveX = moveLast;
							vline = _lastSnapV;
							vertSnap = _lastSnapSideV;
						}
						else
						{
							// линия была и сейчас ее нет, а в диапазоне по высоте нет ни одного объекта
							_lastSnapV = null;
						}
					}
				}
				else
				{
					if (_lastSnapV != vline && _lastSnapV != null)
						_owner.Invalidate(new Rectangle(_lastSnapV._base - 1, _lastSnapV._c1 - 1, 3, 3));
				}
				// vline may be null here, and Draw then shows no vertical line.
				_lastSnapV = vline;
				_lastSnapSideV = vertSnap;
			}
			else
				_lastSnapV = null;


			// горизонтальные линии сравниваем вертикальными координатами
			if ((tagretSide & Side.Horizontal) == Side.Horizontal)
			{
				int top = topleft.Y,
						bottom = anchor == RectAnchor.Point ? Int32.MinValue / 2 : topleft.Y + rectSize.Height;
				Line hline = Snap(top, syc, bottom,
						topleft.X, topleft.X + rectSize.Width,
						_hlines, returnExactMatch, searchRange, out moveY, out horizSnap);
				// Same sticky rule as for vertical lines, using the 16 px tolerance.
				if (hline == null)
				{
					/* если мы в вертикальном диапазоне горизонтальной линии, то фиксируемся по последней, несмотря на то. что линии нет */
					if (_lastSnapH != null)
					{
						int moveLast = 0;
						switch (_lastSnapSideH)
						{
							case Line.Nature.Edge1:
								moveLast = _lastSnapH._base - top;
								break;
							case Line.Nature.Center:
								moveLast = _lastSnapH._base - syc;
								break;
							case Line.Nature.Edge2:
								moveLast = _lastSnapH._base - bottom;
								break;
						}

						if (Math.Abs(moveLast) <= _sensitivityOutOfRange)
						{
							moveY = moveLast;
							hline = _lastSnapH;
							horizSnap = _lastSnapSideH;
						}
					}
				}
				else
				{
					if (_lastSnapH != hline && _lastSnapH != null)
						_owner.Invalidate(new Rectangle(_lastSnapH._base - 1, _lastSnapH._c1 - 1, 3, 3));
				}

				_lastSnapH = hline;
				_lastSnapSideH = horizSnap;
			}
			else
				_lastSnapH = null;

			// The correction is applied to topleft in place; the caller reads the snapped position
			// from it.
			if (moveX != 0)
				topleft.X += moveX;
			if (moveY != 0)
				topleft.Y += moveY;
		}

		/// <summary>
		/// Выполняет отрисовку выравнивающих линий в выбранном прямоугольнике.
		/// </summary>
		/// <param name="g">Графика, в которой выполняется отрисовка.</param>
		/// <param name="r">Прямоугольник, в отрезке которого выполняется отрисовка 
		/// линий выравнивания.</param>
		public void Draw(Graphics g, Rectangle r)
		{
			if (_lastSnapV != null)
			{
				// Draws from the far end of the line's span (widened by 8 px) to the middle of r,
				// or the whole widened span when the middle falls inside it. Example: c1=100,
				// c2=200 and middle y=50 draws from 208 up to 50.
				int y = (r.Top + r.Bottom) / 2;
				int y1 = _lastSnapV._c1 - _sensitivity;
				int y1i = y1;
				int y2 = _lastSnapV._c2 + _sensitivity;
				if (y < y1)
					y1i = y2;
				else if (y > y2)
					y1i = y1;
				else
					y = y2;

				g.DrawLine(_lastSnapV._nature == Line.Nature.Center ? UIElements.PenSnapCenterLine : UIElements.PenSnapSideLine,
						_lastSnapV._base, y1i, _lastSnapV._base, y);
			}

			if (_lastSnapH != null)
			{
				// Same rule as the vertical line, along X.
				int x = (r.Left + r.Right) / 2;
				int x1 = _lastSnapH._c1 - _sensitivity;
				int x1i = x1;
				int x2 = _lastSnapH._c2 + _sensitivity;
				if (x < x1)
					x1i = x2;
				else if (x > x2)
					x1i = x1;
				else
					x = x2;

				g.DrawLine(_lastSnapH._nature == Line.Nature.Center ? UIElements.PenSnapCenterLine : UIElements.PenSnapSideLine,
						x1i, _lastSnapH._base, x, _lastSnapH._base);
			}
		}

		/// <summary>
		/// Выполняет схватывание (привязку) границ объектов. Внутренний класс для 
		/// работы молуля выравнивания.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		private class Line
		{
			#region internal enum
			/// <summary>
			/// Сторона привязки. Различаются противоположные края
			/// объекта, к которым выполняется привязка.
			/// </summary>
			[SuppressMessage("Microsoft.Design", "CA1027:MarkFlagsAsSerializable")]
			public enum Nature
			{
				/// <summary>
				/// Линия выравнивания - левый край или верхний край.
				/// </summary>
				Edge1,
				/// <summary>
				/// Линия выравнивания - правый нижний край.
				/// </summary>
				Edge2,
				/// <summary>
				/// Линия выравнивания проходит через центр объекта.
				/// </summary>
				Center
			} ;
			#endregion


			/// <summary>
			/// Основной атрибут линии, определяющий позицию, в которой линия проходит,
			/// перпендикулярно канторой она строится.
			/// <para><b>Пример:</b><br/>
			/// использование объекта <see cref="Line"/> для вертикальной линии
			/// подразумевает, что переменная <see cref="_base"/> в ней содержит 
			/// значение X координаты линии, в то время как значения <see cref="_c1"/>
			/// и <see cref="_c2"/> выражают верхний и нижний пределы вертикального интервала.</para>
			/// </summary>
			public int _base;
			/// <summary>
			/// Координата вдоль линии. Для вертикальной линии
			/// этот аргумент выражает минимальное значение вертикальной
			/// координаты.
			/// </summary>
			public int _c1;
			/// <summary>
			/// Координата вдоль линии. Для вертикальной линии
			/// этот аргумент выражает максимальное значение вертикальной
			/// координаты.
			/// </summary>
			public int _c2;
			/// <summary>
			/// Содержит указатель на границу объекта, к которой была привязана линия.
			/// Это требуется для того, чтобы понимать, с какой точной выполнялось выравнивание,
			/// потому что иначе мы не сможем одного центра от другого окна будем выравниваться по краю.
			/// </summary>
			public Nature _nature;

			/// <summary>
			/// Инициализирует новый экземпляр класса <see cref="Line"/>.
			/// </summary>
			/// <param name="b">Значение <see cref="_base"/>.</param>
			/// <param name="c1">Значение <see cref="_c1"/>.</param>
			/// <param name="c2">Значение <see cref="_c2"/>.</param>
			/// <param name="nature">Значение <see cref="_nature"/> .</param>
			public Line(int b, int c1, int c2, Nature nature)
			{
				_base = b;
				_c1 = c1;
				_c2 = c2;
				_nature = nature;
			}
		}
	}
}
