/*
 * Stand-in for the native nesting kernel anpn2.dll, which can't be had here; the README names it.
 * Written from its callers in src/: only the functions that the PowerNest class calls. It places
 * parts for real by a plain rule on boxes; its licence check accepts no key.
 *
 * Lengths in mm, angles in degrees, counter-clockwise. A part is placed by its pivot: its outline
 * point p lands at pos + R(angle) F(p - pivot), F mirroring x when horizontal_flip is set. A part
 * counts as the box of its outlines in its orientation; its protection zone is that box grown by
 * its protection offset, or the box of its protection lines. Handles are small positive integers.
 * build.sh exports each function under its DllImport EntryPoint ("#301", ...).
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EPS 1e-7

typedef struct { double x, y; } PN2_Point;
typedef struct { int horizontal_flip; double min_angle, max_angle; } PN2_Orientation;
typedef int (*PN2_StopNesting)(void *user_data);
typedef void (*PN2_MultiUpdateBest)(void *user_data, void *session, void *result);

typedef struct { int n; PN2_Point *p; } Poly;
typedef struct { int n; Poly *v; } Polys;
typedef struct { double x0, y0, x1, y1; } Box;
typedef struct { int n, cap; double *v; } Vec;
/* A part where it stands; rb and rz: its box and protection zone when pos is (0, 0). */
typedef struct { int part; PN2_Point pos; double angle; int flip; Box rb, rz; } Placed;

enum { DELETED, SESSION, SHAPE, PART, SHEET, RESULT, MULTI };

typedef struct {
    int kind;
    Polys outlines, holes, hole_protections, protections; PN2_Point pivot; double offset; /* shape */
    int shape, nors, priority; PN2_Orientation *ors;                                        /* part */
    double width, length, gaps[4], border; Poly polygon; Polys defects;                    /* sheet (gaps: left, right, bottom, top) */
    int sheet, n; Placed *placed;                                                           /* sheet result, interactive nesting */
    int nres, *res;                                                                         /* multi-result */
    PN2_StopNesting stop; void *stop_data; PN2_MultiUpdateBest update; void *update_data;    /* session */
} Obj;

static Obj **objs;
static int nobjs, key_given;
static FILE *log_file;

#define H(i) ((void *)(intptr_t)(i))
#define I(h) ((int)(intptr_t)(h))
#define O(i) objs[(i) - 1]
#define LOG() if (log_file) { fprintf(log_file, "%s\n", __func__); fflush(log_file); }
#define ENTER(session, fail) LOG(); if (!get(session, SESSION)) return fail

static Obj *get(void *h, int kind)
{
    return I(h) >= 1 && I(h) <= nobjs && O(I(h))->kind == kind ? O(I(h)) : NULL;
}

static int make(int kind)
{
    objs = realloc(objs, ++nobjs * sizeof *objs);
    O(nobjs) = calloc(1, sizeof(Obj));
    O(nobjs)->kind = kind;
    return nobjs;
}

static Poly poly(const PN2_Point *p, int n)
{
    Poly r = { n, malloc((n > 0 ? n : 1) * sizeof *p) };
    memcpy(r.p, p, n * sizeof *p);
    return r;
}

static void push(Polys *ps, Poly p)
{
    ps->v = realloc(ps->v, (ps->n + 1) * sizeof p);
    ps->v[ps->n++] = p;
}

static void push_all(Polys *ps, const PN2_Point *p, const int *counts, int n)
{
    for (int i = 0; i < n; p += counts[i++])
        push(ps, poly(p, counts[i]));
}

static void add(Vec *v, double x)
{
    if (v->n == v->cap)
        v->v = realloc(v->v, (v->cap = 2 * v->cap + 16) * sizeof(double));
    v->v[v->n++] = x;
}

static int by_value(const void *a, const void *b)
{
    double d = *(const double *)a - *(const double *)b;
    return (d > 0) - (d < 0);
}

static void sort_unique(Vec *v)
{
    qsort(v->v, v->n, sizeof(double), by_value);
    int n = 0;
    for (int i = 0; i < v->n; i++)
        if (n == 0 || v->v[i] - v->v[n - 1] > EPS)
            v->v[n++] = v->v[i];
    v->n = n;
}

/* ---- Geometry ---- */

static double lo(Box b, int axis) { return axis ? b.y0 : b.x0; }
static double hi(Box b, int axis) { return axis ? b.y1 : b.x1; }
static Box grow(Box b, double d) { return (Box){ b.x0 - d, b.y0 - d, b.x1 + d, b.y1 + d }; }
static Box at(Box b, PN2_Point p) { return (Box){ b.x0 + p.x, b.y0 + p.y, b.x1 + p.x, b.y1 + p.y }; }
static int overlap(Box a, Box b) { return a.x0 < b.x1 - EPS && b.x0 < a.x1 - EPS && a.y0 < b.y1 - EPS && b.y0 < a.y1 - EPS; }

static Box poly_box(const Poly *p)
{
    Box b = { INFINITY, INFINITY, -INFINITY, -INFINITY };
    for (int i = 0; i < p->n; i++)
        b = (Box){ fmin(b.x0, p->p[i].x), fmin(b.y0, p->p[i].y), fmax(b.x1, p->p[i].x), fmax(b.y1, p->p[i].y) };
    return b;
}

static int inside(const Poly *p, double x, double y)
{
    int in = 0;
    for (int i = 0, j = p->n - 1; i < p->n; j = i++)
        if ((p->p[i].y > y) != (p->p[j].y > y) && x < p->p[i].x + (y - p->p[i].y) * (p->p[j].x - p->p[i].x) / (p->p[j].y - p->p[i].y))
            in = !in;
    return in;
}

/* True when an edge of the polygon passes through the open box (Liang-Barsky clipping). */
static int edge_hits(const Poly *p, Box r)
{
    r = grow(r, -EPS);
    for (int i = 0; i < p->n; i++)
    {
        PN2_Point a = p->p[i], b = p->p[(i + 1) % p->n];
        double t0 = 0, t1 = 1, d[4] = { a.x - b.x, b.x - a.x, a.y - b.y, b.y - a.y }, q[4] = { a.x - r.x0, r.x1 - a.x, a.y - r.y0, r.y1 - a.y };
        int k = 0;
        for (; k < 4 && (d[k] != 0 || q[k] > 0); k++)
        {
            if (d[k] < 0)
                t0 = fmax(t0, q[k] / d[k]);
            else if (d[k] > 0)
                t1 = fmin(t1, q[k] / d[k]);
        }
        if (k == 4 && t0 < t1)
            return 1;
    }
    return 0;
}

static int poly_overlaps(const Poly *p, Box b) { return edge_hits(p, b) || inside(p, (b.x0 + b.x1) / 2, (b.y0 + b.y1) / 2); }
static int box_within(Box b, const Poly *p) { return !edge_hits(p, b) && inside(p, (b.x0 + b.x1) / 2, (b.y0 + b.y1) / 2); }

static Obj *shape_of(const Placed *a) { return O(O(a->part)->shape); }

/* The polygon of a's shape where a stands (a copy to free). */
static Poly landed(const Placed *a, const Poly *p)
{
    PN2_Point pivot = shape_of(a)->pivot;
    double r = a->angle * M_PI / 180, c = cos(r), s = sin(r);
    Poly m = poly(p->p, p->n);
    for (int i = 0; i < m.n; i++)
    {
        double x = (p->p[i].x - pivot.x) * (a->flip ? -1 : 1), y = p->p[i].y - pivot.y;
        m.p[i] = (PN2_Point){ a->pos.x + c * x - s * y, a->pos.y + s * x + c * y };
    }
    return m;
}

static Box polys_box(const Placed *a, const Polys *ps)
{
    Placed z = *a;
    Box b = { INFINITY, INFINITY, -INFINITY, -INFINITY };
    z.pos = (PN2_Point){ 0, 0 };
    for (int i = 0; i < ps->n; i++)
    {
        Poly m = landed(&z, &ps->v[i]);
        Box c = poly_box(&m);
        b = (Box){ fmin(b.x0, c.x0), fmin(b.y0, c.y0), fmax(b.x1, c.x1), fmax(b.y1, c.y1) };
        free(m.p);
    }
    return b;
}

/* Turns a placement, with its box and protection zone. */
static void orient(Placed *a, double angle, int flip)
{
    Obj *s = shape_of(a);
    a->angle = angle;
    a->flip = flip != 0;
    a->rb = polys_box(a, &s->outlines);
    a->rz = s->protections.n ? polys_box(a, &s->protections) : grow(a->rb, s->offset);
}

/* The k-th hole of a's shape (its protection line where one is set), where a stands. */
static Poly hole(const Placed *a, int k)
{
    Obj *s = shape_of(a);
    return landed(a, k < s->hole_protections.n ? &s->hole_protections.v[k] : &s->holes.v[k]);
}

/* True when a's protection zone lies inside a hole of o. */
static int in_hole(const Placed *a, const Placed *o)
{
    int in = 0;
    for (int k = 0; !in && k < shape_of(o)->holes.n; k++)
    {
        Poly h = hole(o, k);
        in = box_within(at(a->rz, a->pos), &h);
        free(h.p);
    }
    return in;
}

static Box usable(const Obj *sheet)
{
    if (sheet->polygon.n)
        return grow(poly_box(&sheet->polygon), -sheet->border);
    return (Box){ sheet->gaps[0], sheet->gaps[2], sheet->length - sheet->gaps[1], sheet->width - sheet->gaps[3] };
}

/* True when a may stand where it is in the sheet result r, r's placement at index skip aside. */
static int valid(const Obj *r, const Placed *a, int skip)
{
    const Obj *s = O(r->sheet);
    Box b = at(a->rb, a->pos), z = at(a->rz, a->pos), u = usable(s);
    if (s->polygon.n ? !box_within(grow(b, s->border), &s->polygon) : b.x0 < u.x0 - EPS || b.y0 < u.y0 - EPS || b.x1 > u.x1 + EPS || b.y1 > u.y1 + EPS)
        return 0;
    for (int i = 0; i < s->defects.n; i++)
        if (poly_overlaps(&s->defects.v[i], z))
            return 0;
    for (int i = 0; i < r->n; i++)
    {
        const Placed *o = &r->placed[i];
        if (i != skip && (overlap(z, at(o->rb, o->pos)) || overlap(at(o->rz, o->pos), b)) && !in_hole(a, o) && !in_hole(o, a))
            return 0;
    }
    return 1;
}

static void add_box(Vec *v, Box b, int axis)
{
    add(v, lo(b, axis));
    add(v, hi(b, axis));
}

/* The positions of a along an axis (0: x, 1: y) at which an edge of its box or zone meets an edge
   of the usable area, a defect, or another part's box, zone or hole; sorted. */
static Vec stops(const Obj *r, const Placed *a, int skip, int axis)
{
    const Obj *s = O(r->sheet);
    Vec e = { 0 }, c = { 0 };
    add_box(&e, usable(s), axis);
    for (int i = 0; i < s->polygon.n; i++)
        add_box(&e, grow(poly_box(&(Poly){ 1, &s->polygon.p[i] }), s->border), axis);
    for (int i = 0; i < s->defects.n; i++)
        add_box(&e, poly_box(&s->defects.v[i]), axis);
    for (int i = 0; i < r->n; i++)
    {
        const Placed *o = &r->placed[i];
        if (i == skip)
            continue;
        add_box(&e, at(o->rb, o->pos), axis);
        add_box(&e, at(o->rz, o->pos), axis);
        for (int k = 0; k < shape_of(o)->holes.n; k++)
        {
            Poly h = hole(o, k);
            add_box(&e, poly_box(&h), axis);
            free(h.p);
        }
    }
    double own[4] = { lo(a->rb, axis), hi(a->rb, axis), lo(a->rz, axis), hi(a->rz, axis) };
    for (int i = 0; i < e.n; i++)
        for (int k = 0; k < 4; k++)
            add(&c, e.v[i] - own[k]);
    free(e.v);
    sort_unique(&c);
    return c;
}

static void append(Obj *r, Placed a)
{
    r->placed = realloc(r->placed, (r->n + 1) * sizeof a);
    r->placed[r->n++] = a;
}

static int find(const Obj *r, void *part)
{
    for (int i = 0; i < r->n; i++)
        if (r->placed[i].part == I(part))
            return i;
    return -1;
}

/* Moves a from where it stands toward pos + (dx, dy) as far as it stays valid in r. */
static void slide(const Obj *r, Placed *a, int skip, double dx, double dy)
{
    Vec t = { 0 };
    PN2_Point p0 = a->pos;
    double done = 0;
    for (int axis = 0; axis < 2; axis++)
    {
        double d = axis ? dy : dx;
        Vec s = fabs(d) > EPS ? stops(r, a, skip, axis) : (Vec){ 0 };
        for (int k = 0; k < s.n; k++)
        {
            double v = (s.v[k] - (axis ? p0.y : p0.x)) / d;
            if (v > 0 && v < 1)
                add(&t, v);
        }
        free(s.v);
    }
    add(&t, 1);
    sort_unique(&t);
    /* Between two stops no box edge meets another: a stop is reached when the way there is clear. */
    for (int k = 0; k < t.n; k++)
    {
        a->pos = (PN2_Point){ p0.x + (done + t.v[k]) / 2 * dx, p0.y + (done + t.v[k]) / 2 * dy };
        if (!valid(r, a, skip))
            break;
        a->pos = (PN2_Point){ p0.x + t.v[k] * dx, p0.y + t.v[k] * dy };
        if (!valid(r, a, skip))
            break;
        done = t.v[k];
    }
    a->pos = (PN2_Point){ p0.x + done * dx, p0.y + done * dy };
    free(t.v);
}

/* ---- Nesting ---- */

/* Puts the part in r at the valid pose with the least x, then the least y, over its orientations. */
static int nest_one(Obj *r, int part)
{
    const Obj *p = O(part);
    Placed a = { part }, best = { 0 };
    int found = 0;
    for (int k = 0; k < p->nors; k++)
    {
        PN2_Orientation o = p->ors[k];
        int is_free = o.max_angle - o.min_angle >= 360;
        for (int t = 0; t < (is_free ? (o.horizontal_flip ? 8 : 4) : 1); t++)
        {
            orient(&a, is_free ? t % 4 * 90 : o.min_angle, is_free ? t / 4 : o.horizontal_flip);
            Vec xs = stops(r, &a, -1, 0), ys = stops(r, &a, -1, 1);
            for (int i = 0; i < xs.n && !(found && xs.v[i] > best.pos.x); i++)
                for (int j = 0; j < ys.n && !(found && xs.v[i] == best.pos.x && ys.v[j] >= best.pos.y); j++)
                {
                    a.pos = (PN2_Point){ xs.v[i], ys.v[j] };
                    if (valid(r, &a, -1))
                    {
                        best = a;
                        found = 1;
                    }
                }
            free(xs.v);
            free(ys.v);
        }
    }
    if (found)
        append(r, best);
    return found;
}

static double part_area(int part)
{
    Placed a = { part };
    orient(&a, 0, 0);
    return (a.rb.x1 - a.rb.x0) * (a.rb.y1 - a.rb.y0);
}

/* Higher priority first, then larger box first. */
static int by_priority(const void *a, const void *b)
{
    int p = *(const int *)a, q = *(const int *)b;
    if (O(p)->priority != O(q)->priority)
        return O(q)->priority - O(p)->priority;
    double d = part_area(q) - part_area(p);
    return d != 0 ? (d > 0) - (d < 0) : p - q;
}

static void add_result(int m, int r)
{
    O(m)->res = realloc(O(m)->res, (O(m)->nres + 1) * sizeof(int));
    O(m)->res[O(m)->nres++] = r;
}

static int new_result(int m, int sheet)
{
    int r = make(RESULT);
    O(r)->sheet = sheet;
    add_result(m, r);
    return r;
}

static int copy_result(int r)
{
    int c = make(RESULT);
    *O(c) = *O(r);
    O(c)->placed = malloc((O(r)->n + 1) * sizeof(Placed));
    memcpy(O(c)->placed, O(r)->placed, O(r)->n * sizeof(Placed));
    return c;
}

static int copy_multi(void *multi)
{
    int m = make(MULTI);
    for (int i = 0; i < O(I(multi))->nres; i++)
        add_result(m, copy_result(O(I(multi))->res[i]));
    return m;
}

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec * 1e-9;
}

/* Nests the parts in m: first in the free room of its sheet results, then on new sheets in the given
   order, each up to its quantity. Asks the stop callback before each part, and stops when it answers
   true or the time is spent; calls the update callback after each part placed. */
static void fill(void *session, int m, void **parts, int np, void **sheets, int ns, const int *quantities, double time)
{
    const Obj *ses = get(session, SESSION);
    double end = now() + time;
    int *todo = malloc((np + 1) * sizeof(int)), left = 0, stopped = 0;
    for (int i = 0; i < np; i++)
        if (get(parts[i], PART))
            todo[left++] = I(parts[i]);
    qsort(todo, left, sizeof(int), by_priority);
    for (int k = 0, s = -1, q = 0; left > 0 && !stopped; k++)
    {
        int fresh = k == O(m)->nres;
        if (fresh)
        {
            while (s < ns && (s < 0 || q >= quantities[s] || !get(sheets[s], SHEET)))
                s++, q = 0;
            if (s == ns)
                break;
            q++;
            new_result(m, I(sheets[s]));
        }
        Obj *r = O(O(m)->res[k]);
        for (int i = 0; i < left && !stopped; )
        {
            stopped = (ses->stop && ses->stop(ses->stop_data)) || now() > end;
            if (stopped || !nest_one(r, todo[i]))
            {
                i++;
                continue;
            }
            memmove(&todo[i], &todo[i + 1], (--left - i) * sizeof(int));
            if (ses->update)
                ses->update(ses->update_data, session, H(m));
        }
        if (fresh && r->n == 0)
        {
            /* A sheet left empty is not in the result; another of the same would stay empty too. */
            O(m)->nres--;
            k--;
            q = quantities[s];
        }
    }
    free(todo);
}

/* ---- Session and licence ---- */

void PN2_GetCredentialData(uint64_t *data, uint64_t *mask)
{
    LOG();
    *data = (uint64_t)time(NULL) * 0x9E3779B97F4A7C15ULL;
    *mask = 0xA5A5A5A5A5A5A5A5ULL ^ (uint64_t)clock();
}

void PN2_SetKey(uint64_t key)
{
    LOG();
    key_given = 1;
}

/* The key given to PN2_SetKey is checked here: this stand-in accepts none, and refuses that session. */
void *PN2_CreateSession(void)
{
    LOG();
    if (key_given)
    {
        key_given = 0;
        return NULL;
    }
    return H(make(SESSION));
}

int PN2_DeleteSession(void *session)
{
    ENTER(session, -1);
    get(session, SESSION)->kind = DELETED;
    return 0;
}

int PN2_LogFunctionCalls(const char *file)
{
    if (log_file)
        fclose(log_file);
    log_file = file ? fopen(file, "w") : NULL;
    LOG();
    return !file || log_file;
}

int PN2_SetSessionMultiCallbacks(void *session, PN2_StopNesting stop, void *stop_data, PN2_MultiUpdateBest update, void *update_data)
{
    ENTER(session, -1);
    Obj *s = get(session, SESSION);
    s->stop = stop;
    s->stop_data = stop_data;
    s->update = update;
    s->update_data = update_data;
    return 0;
}

/* Any number of threads from one is accepted; the stand-in still computes on one. */
int PN2_SetSessionNbThreads(void *session, int nb_threads)
{
    ENTER(session, -1);
    return nb_threads >= 1 ? 0 : -1;
}

/* ---- Shapes ---- */

static void *add_shape(const PN2_Point *p, const int *counts, int n, PN2_Point pivot)
{
    for (int i = 0; i < n; i++)
        if (counts[i] < 3)
            return H(-1);
    int h = make(SHAPE);
    push_all(&O(h)->outlines, p, counts, n);
    O(h)->pivot = pivot;
    return H(h);
}

void *PN2_AddShape(void *session, PN2_Point *p, int nb_points, PN2_Point pivot)
{
    ENTER(session, H(-1));
    return add_shape(p, &nb_points, 1, pivot);
}

void *PN2_AddComplexShape(void *session, PN2_Point *all_points, int *nb_outline_point, int nb_outlines, PN2_Point pivot)
{
    ENTER(session, H(-1));
    return add_shape(all_points, nb_outline_point, nb_outlines, pivot);
}

#define SHAPE_ENTER() ENTER(session, -1); Obj *s = get(shape, SHAPE); if (!s) return -1

int PN2_ShapeAddHole(void *session, void *shape, PN2_Point *hole_points, int hole_nb_points)
{
    SHAPE_ENTER();
    push(&s->holes, poly(hole_points, hole_nb_points));
    return 0;
}

int PN2_ShapeSetProtectionOffset(void *session, void *shape, double protection_offset)
{
    SHAPE_ENTER();
    s->offset = protection_offset;
    return 0;
}

int PN2_ShapeSetProtectionLine(void *session, void *shape, PN2_Point *protection, int protection_nb_points)
{
    SHAPE_ENTER();
    s->protections.n = 0;
    push(&s->protections, poly(protection, protection_nb_points));
    return 0;
}

int PN2_ComplexShapeSetProtectionLine(void *session, void *shape, PN2_Point *protections, int *outlines_nb_points, int nb_polygons)
{
    SHAPE_ENTER();
    s->protections.n = 0;
    push_all(&s->protections, protections, outlines_nb_points, nb_polygons);
    return 0;
}

/* The protection line of the shape's next hole, in the order the holes were added. */
int PN2_HoleSetProtectionLine(void *session, void *shape, PN2_Point *protection, int protection_nb_points)
{
    SHAPE_ENTER();
    push(&s->hole_protections, poly(protection, protection_nb_points));
    return 0;
}

/* ---- Sheets ---- */

void *PN2_AddMetalSheet(void *session, double width, double length)
{
    ENTER(session, H(-1));
    int h = make(SHEET);
    O(h)->width = width;
    O(h)->length = length;
    return H(h);
}

void *PN2_AddPolygonalSheetWithBorderGap(void *session, PN2_Point *points, int nb_points, double border_gap)
{
    ENTER(session, H(-1));
    if (nb_points < 3)
        return H(-1);
    int h = make(SHEET);
    O(h)->polygon = poly(points, nb_points);
    O(h)->border = border_gap;
    return H(h);
}

int PN2_SheetAddBorderGaps(void *session, void *sheet, double left_gap, double right_gap, double bottom_gap, double top_gap)
{
    ENTER(session, -1);
    Obj *s = get(sheet, SHEET);
    if (!s)
        return -1;
    memcpy(s->gaps, (double[]){ left_gap, right_gap, bottom_gap, top_gap }, sizeof s->gaps);
    return 0;
}

int PN2_SheetAddDefect(void *session, void *sheet, PN2_Point *defect_points, int defect_nb_point)
{
    ENTER(session, -1);
    Obj *s = get(sheet, SHEET);
    if (!s || defect_nb_point < 3)
        return -1;
    push(&s->defects, poly(defect_points, defect_nb_point));
    return 0;
}

/* ---- Orientations and parts ---- */

PN2_Orientation PN2_CreateOrientation(double angle)
{
    LOG();
    return (PN2_Orientation){ 0, angle, angle };
}

PN2_Orientation PN2_CreateXFlippedOrientation(double angle)
{
    LOG();
    return (PN2_Orientation){ 1, angle, angle };
}

/* Any angle (the stand-in tries the quarter turns), mirrored too when flip is set. */
PN2_Orientation PN2_CreateFreeOrientation(int flip)
{
    LOG();
    return (PN2_Orientation){ flip != 0, 0, 360 };
}

static int add_part(void *shape, const PN2_Orientation *ors, int nb_orientations)
{
    int h = make(PART);
    O(h)->shape = I(shape);
    O(h)->nors = nb_orientations;
    O(h)->ors = malloc(nb_orientations * sizeof *ors);
    memcpy(O(h)->ors, ors, nb_orientations * sizeof *ors);
    return h;
}

void *PN2_AddPart(void *session, void *shape, PN2_Orientation *ors, int nb_orientations)
{
    ENTER(session, H(-1));
    return get(shape, SHAPE) && nb_orientations > 0 ? H(add_part(shape, ors, nb_orientations)) : H(-1);
}

int PN2_AddSeveralParts(void *session, void *shape, PN2_Orientation *ors, int nb_orientations, int quantity, void **parts)
{
    ENTER(session, -1);
    if (!get(shape, SHAPE) || nb_orientations < 1 || quantity < 1)
        return -1;
    for (int i = 0; i < quantity; i++)
        parts[i] = H(add_part(shape, ors, nb_orientations));
    return 0;
}

int PN2_PartSetPriority(void *session, void *part, int priority)
{
    ENTER(session, -1);
    Obj *p = get(part, PART);
    if (!p)
        return -1;
    p->priority = priority;
    return 0;
}

/* ---- Automatic nesting and results ---- */

void *PN2_MultiNest(void *session, void **sheets, int nb_sheets, int *sheet_quantities, void **parts, int nb_parts, double time)
{
    ENTER(session, H(-1));
    int m = make(MULTI);
    fill(session, m, parts, nb_parts, sheets, nb_sheets, sheet_quantities, time);
    return H(m);
}

/* The parts where the caller puts them, sheet after sheet, with no check. */
void *PN2_MultiPreNest(void *session, int nb_sheets, void **sheets, int *nb_parts_on_sheet, void **parts, PN2_Orientation *ors, PN2_Point *pos)
{
    ENTER(session, H(-1));
    int m = make(MULTI);
    for (int i = 0, k = 0; i < nb_sheets; i++)
    {
        int r = new_result(m, I(sheets[i]));
        for (int j = 0; j < nb_parts_on_sheet[i]; j++, k++)
        {
            if (!get(sheets[i], SHEET) || !get(parts[k], PART))
                return H(-1);
            Placed a = { I(parts[k]), pos[k] };
            orient(&a, ors[k].min_angle, ors[k].horizontal_flip);
            append(O(r), a);
        }
    }
    return H(m);
}

/* A copy of the result with the new parts: first in its sheets' free room, then on the new sheets. */
static void *nest_more(void *session, void *multi_result, void **sheets, int nb_sheets, int *sheet_quantities, void **parts, int nb_parts, double time)
{
    if (!get(multi_result, MULTI))
        return H(-1);
    int m = copy_multi(multi_result);
    fill(session, m, parts, nb_parts, sheets, nb_sheets, sheet_quantities, time);
    return H(m);
}

void *PN2_MultiNestMore(void *session, void *multi_result, void **sheets, int nb_sheets, int *sheet_quantities, void **parts, int nb_parts, double time)
{
    ENTER(session, H(-1));
    return nest_more(session, multi_result, sheets, nb_sheets, sheet_quantities, parts, nb_parts, time);
}

/* The fillers go in the existing sheets' free room only. */
void *PN2_CompleteMultiResultWithFillerParts(void *session, void *multi_result, void **parts, int nb_parts, double time)
{
    ENTER(session, H(-1));
    return nest_more(session, multi_result, NULL, 0, NULL, parts, nb_parts, time);
}

int PN2_GetMultiResultInfos(void *session, void *multi_result, int *nb_sheets)
{
    ENTER(session, -1);
    Obj *m = get(multi_result, MULTI);
    if (!m)
        return -1;
    *nb_sheets = m->nres;
    return 0;
}

/* The sheet result at an index, and its sheet. */
void *PN2_GetResult(void *session, void *multi_result, int multi_index, void **sheet_result)
{
    ENTER(session, H(-1));
    Obj *m = get(multi_result, MULTI);
    if (!m || multi_index < 0 || multi_index >= m->nres)
        return H(-1);
    *sheet_result = H(O(m->res[multi_index])->sheet);
    return H(m->res[multi_index]);
}

/* The largest x that a part's box reaches, and the number of parts. */
int PN2_GetResultInfos(void *session, void *result, double *length, int *nb_nested)
{
    ENTER(session, -1);
    Obj *r = get(result, RESULT);
    if (!r)
        return -1;
    *length = 0;
    for (int i = 0; i < r->n; i++)
        *length = fmax(*length, r->placed[i].rb.x1 + r->placed[i].pos.x);
    *nb_nested = r->n;
    return 0;
}

/* 1 and the part's pose when it is nested in the result, 0 when it isn't there. */
int PN2_GetNestedPart(void *session, void *result, void *part, PN2_Point *pos, PN2_Orientation *o)
{
    ENTER(session, -1);
    Obj *r = get(result, RESULT);
    int i = r ? find(r, part) : -1;
    *pos = i < 0 ? (PN2_Point){ 0, 0 } : r->placed[i].pos;
    *o = i < 0 ? (PN2_Orientation){ 0, 0, 0 } : (PN2_Orientation){ r->placed[i].flip, r->placed[i].angle, r->placed[i].angle };
    return r ? i >= 0 : -1;
}

static PN2_Point corner;

static double to_corner(const Placed *a)
{
    Box b = at(a->rb, a->pos);
    return hypot(fmin(fabs(b.x0 - corner.x), fabs(b.x1 - corner.x)), fmin(fabs(b.y0 - corner.y), fabs(b.y1 - corner.y)));
}

/* Nearer to the corner first. */
static int by_corner(const void *a, const void *b)
{
    return (to_corner(a) > to_corner(b)) - (to_corner(a) < to_corner(b));
}

/* A copy in which each part, the nearest to the corner first (1 to 4: bottom-left, bottom-right,
   top-left, top-right), slides along x, then y, toward the corner as far as it stays valid. */
void *PN2_Compact(void *session, void *result, int type, double time)
{
    ENTER(session, H(-1));
    if (!get(result, RESULT) || type < 1 || type > 4)
        return H(-1);
    int c = copy_result(I(result));
    Obj *r = O(c);
    Box u = usable(O(r->sheet));
    int right = type == 2 || type == 4, top = type >= 3;
    corner = (PN2_Point){ right ? u.x1 : u.x0, top ? u.y1 : u.y0 };
    qsort(r->placed, r->n, sizeof(Placed), by_corner);
    for (int i = 0; i < r->n; i++)
    {
        Placed *a = &r->placed[i];
        Box b = at(a->rb, a->pos);
        slide(r, a, i, right ? u.x1 - b.x1 : u.x0 - b.x0, 0);
        b = at(a->rb, a->pos);
        slide(r, a, i, 0, top ? u.y1 - b.y1 : u.y0 - b.y0);
    }
    return H(c);
}

/* A copy in which the parts' distances from the usable area's lower edge (and, until the sheet's
   length, from its left edge) are stretched by one factor, so that the farthest part reaches the end. */
void *PN2_Spread(void *session, void *result, int spread_until_sheet_length, double time)
{
    ENTER(session, H(-1));
    if (!get(result, RESULT))
        return H(-1);
    int c = copy_result(I(result));
    Obj *r = O(c);
    Box u = usable(O(r->sheet));
    for (int axis = 1; axis >= (spread_until_sheet_length ? 0 : 1); axis--)
    {
        double f = INFINITY;
        for (int i = 0; i < r->n; i++)
        {
            Box b = at(r->placed[i].rb, r->placed[i].pos);
            if (lo(b, axis) - lo(u, axis) > EPS)
                f = fmin(f, (hi(u, axis) - lo(u, axis) - (hi(b, axis) - lo(b, axis))) / (lo(b, axis) - lo(u, axis)));
        }
        for (int i = 0; i < r->n && f > 1 && f < INFINITY; i++)
        {
            double shift = (f - 1) * (lo(at(r->placed[i].rb, r->placed[i].pos), axis) - lo(u, axis));
            *(axis ? &r->placed[i].pos.y : &r->placed[i].pos.x) += shift;
        }
    }
    return H(c);
}

/* ---- Interactive nesting: an editable sheet result on one sheet ---- */

void *PN2I_CreateNesting(void *session, void *sheet)
{
    ENTER(session, H(-1));
    if (!get(sheet, SHEET))
        return H(-1);
    int h = make(RESULT);
    O(h)->sheet = I(sheet);
    return H(h);
}

int PN2I_DeleteNesting(void *session, void *nesting)
{
    ENTER(session, -1);
    Obj *r = get(nesting, RESULT);
    if (!r)
        return -1;
    r->kind = DELETED;
    return 0;
}

/* Puts the part where told, moving it when it is already there. */
static int put(Obj *r, void *part, PN2_Orientation o, PN2_Point pos)
{
    if (!r || !get(part, PART))
        return -1;
    Placed a = { I(part), pos };
    int i = find(r, part);
    orient(&a, o.min_angle, o.horizontal_flip);
    if (i < 0)
        append(r, a);
    else
        r->placed[i] = a;
    return 0;
}

static int take(Obj *r, void *part)
{
    int i = r ? find(r, part) : -1;
    if (i < 0)
        return -1;
    memmove(&r->placed[i], &r->placed[i + 1], (--r->n - i) * sizeof(Placed));
    return 0;
}

int PN2I_NestPart(void *session, void *nesting, void *part, PN2_Orientation o, PN2_Point pos)
{
    ENTER(session, -1);
    return put(get(nesting, RESULT), part, o, pos);
}

int PN2I_NestParts(void *session, void *nesting, void **parts, PN2_Orientation *ors, PN2_Point *pos, int nb_parts)
{
    ENTER(session, -1);
    int result = 0;
    for (int i = 0; i < nb_parts; i++)
        result |= put(get(nesting, RESULT), parts[i], ors[i], pos[i]);
    return result;
}

int PN2I_RemovePart(void *session, void *nesting, void *part)
{
    ENTER(session, -1);
    return take(get(nesting, RESULT), part);
}

int PN2I_RemoveParts(void *session, void *nesting, void **parts, int nb_parts)
{
    ENTER(session, -1);
    int result = 0;
    for (int i = 0; i < nb_parts; i++)
        result |= take(get(nesting, RESULT), parts[i]);
    return result;
}

/* The nesting and the part at a pose, for the Try calls, with the part's own current place (skip). */
static Obj *trial(void *nesting, void *part, PN2_Orientation o, PN2_Point pos, Placed *a, int *skip)
{
    Obj *r = get(nesting, RESULT);
    if (!r || !get(part, PART))
        return NULL;
    *a = (Placed){ I(part), pos };
    orient(a, o.min_angle, o.horizontal_flip);
    *skip = find(r, part);
    return r;
}

/* 1 when the pose is valid, the part's own current place aside. */
int PN2I_TryNestPart(void *session, void *nesting, void *part, PN2_Orientation o, PN2_Point pos)
{
    ENTER(session, -1);
    Placed a;
    int skip;
    Obj *r = trial(nesting, part, o, pos, &a, &skip);
    return r ? valid(r, &a, skip) : -1;
}

/* 1 and the valid position nearest to pos. */
int PN2I_TryNestPartAround(void *session, void *nesting, void *part, PN2_Orientation o, PN2_Point pos, PN2_Point *found_position)
{
    ENTER(session, -1);
    Placed a;
    int skip;
    Obj *r = trial(nesting, part, o, pos, &a, &skip);
    if (!r)
        return -1;
    Vec xs = stops(r, &a, skip, 0), ys = stops(r, &a, skip, 1);
    double best = INFINITY;
    add(&xs, pos.x);
    add(&ys, pos.y);
    for (int i = 0; i < xs.n; i++)
        for (int j = 0; j < ys.n; j++)
        {
            a.pos = (PN2_Point){ xs.v[i], ys.v[j] };
            if (hypot(a.pos.x - pos.x, a.pos.y - pos.y) < best && valid(r, &a, skip))
            {
                best = hypot(a.pos.x - pos.x, a.pos.y - pos.y);
                *found_position = a.pos;
            }
        }
    free(xs.v);
    free(ys.v);
    return best < INFINITY;
}

/* 1 and where the part, from a valid start, stops on its way to the objective; sliding then along
   the contacts (along x, then y, while it moves) toward the objective when asked. 0 when the start
   isn't valid. */
int PN2I_TrySqueezePart(void *session, void *nesting, void *part, PN2_Orientation o, PN2_Point starting_position, PN2_Point objective_position, int slide_on_contacts, PN2_Point *found_position)
{
    ENTER(session, -1);
    Placed a;
    int skip;
    Obj *r = trial(nesting, part, o, starting_position, &a, &skip);
    if (!r)
        return -1;
    if (!valid(r, &a, skip))
        return 0;
    slide(r, &a, skip, objective_position.x - a.pos.x, objective_position.y - a.pos.y);
    for (PN2_Point p = { NAN, NAN }; slide_on_contacts && (p.x != a.pos.x || p.y != a.pos.y); )
    {
        p = a.pos;
        slide(r, &a, skip, objective_position.x - a.pos.x, 0);
        slide(r, &a, skip, 0, objective_position.y - a.pos.y);
    }
    *found_position = a.pos;
    return 1;
}
