import { test } from 'node:test';
import assert from 'node:assert/strict';
import { mkdtempSync, readFileSync } from 'node:fs';
import { tmpdir } from 'node:os';
import { open } from '../stubs/webview2-host.mjs';

// Opens the page in the stand-in host; the browser closes when the test ends.
async function start(t, options) {
    const host = await open(options);
    t.after(() => host.browser.close());
    return host;
}

// A solid PNG of the given size, drawn in the page.
async function png(page, width, height) {
    const base64 = await page.evaluate(async ([w, h]) => {
        const canvas = new OffscreenCanvas(w, h);
        canvas.getContext('2d').fillRect(0, 0, w, h);
        const bytes = new Uint8Array(await (await canvas.convertToBlob()).arrayBuffer());
        return btoa(String.fromCharCode(...bytes));
    }, [width, height]);
    return { name: `${width}x${height}.png`, mimeType: 'image/png', buffer: Buffer.from(base64, 'base64') };
}

const status = page => page.$eval('#status', s => [s.textContent, s.className]);

async function addFiles(page, files) {
    await page.setInputFiles('#files', files);
    await page.waitForFunction(() => document.getElementById('status').textContent);
}

test('frames from files are laid out in columns', async t => {
    const { page } = await start(t);
    await page.fill('#columns', '2');
    await addFiles(page, [await png(page, 30, 10), await png(page, 10, 25), await png(page, 20, 20)]);
    assert.deepEqual(await page.$eval('#sheet', c => [c.width, c.height]), [60, 50]);
    assert.deepEqual(await status(page), ['3 frames · 60×50 px', '']);
});

test('an image on the clipboard is pasted as a frame', async t => {
    const { page } = await start(t);
    await addFiles(page, [await png(page, 8, 8)]);
    await page.evaluate(async () => {
        const canvas = new OffscreenCanvas(8, 8);
        canvas.getContext('2d');
        const blob = await canvas.convertToBlob();
        await navigator.clipboard.write([new ClipboardItem({ 'image/png': blob })]);
    });
    await page.click('#paste');
    await page.waitForFunction(() => document.getElementById('status').textContent.startsWith('2 frames'));
    assert.deepEqual(await status(page), ['2 frames · 16×8 px', '']);
});

test('save hands the sheet to the host as a PNG', async t => {
    const saveDir = mkdtempSync(`${tmpdir()}/sheet-`);
    const { page, calls } = await start(t, { saveDir });
    await addFiles(page, [await png(page, 12, 7), await png(page, 5, 9)]);
    await page.click('#save');
    await page.waitForSelector('#status.ok');
    assert.equal(calls.filter(c => c[1] === 'savePng').length, 1);
    const file = readFileSync(`${saveDir}/spritesheet.png`);
    assert.deepEqual([file.readUInt32BE(16), file.readUInt32BE(20)], [24, 9]);
    assert.equal((await status(page))[0], `✔ Saved: ${saveDir}/spritesheet.png`);
});

test('title bar calls the window methods', async t => {
    const { page, calls } = await start(t);
    assert.ok(await page.isHidden('#restore'));
    await page.click('#max');
    await page.waitForSelector('#max', { state: 'hidden' });
    await page.click('#restore');
    await page.waitForSelector('#restore', { state: 'hidden' });
    await page.click('#min');
    await page.mouse.click(300, 10);
    await Promise.all([page.waitForEvent('close'), page.click('#close').catch(() => {})]);
    assert.deepEqual(calls, [['gui', 'Maximize'], ['gui', 'Restore'], ['gui', 'Minimize'],
        ['gui', 'StartDrag'], ['appCtrl', 'close']]);
});

test('a link opens through the host and the page stays', async t => {
    const { page, calls } = await start(t);
    await page.click('a');
    await page.evaluate(() => 0);
    assert.deepEqual(calls, [['appCtrl', 'openUrl', 'https://en.wikipedia.org/wiki/Texture_atlas']]);
    assert.equal(page.url(), 'https://ahk.localhost/index.html');
});

test('the zoom hint shows the percentage', async t => {
    const { page } = await start(t);
    await page.evaluate(() => showZoomHint(125));
    assert.equal(await page.textContent('#zoom-hint:visible'), '125%');
});

test('errors give an err status and nothing to save', async t => {
    const { page, calls } = await start(t);
    await page.click('#save');
    assert.equal((await status(page))[1], 'err');

    await addFiles(page, [await png(page, 4, 4)]);
    await page.fill('#columns', '');
    assert.equal((await status(page))[1], 'err');
    await page.click('#save');
    assert.equal((await status(page))[1], 'err');

    await page.fill('#columns', '1');
    await page.evaluate(() => navigator.clipboard.writeText('just text'));
    await page.click('#paste');
    await page.waitForSelector('#status.err');
    assert.deepEqual(await status(page), ['No image on the clipboard', 'err']);

    await page.setInputFiles('#files', [{ name: 'notes.png', mimeType: 'image/png', buffer: Buffer.from('text') }]);
    await page.waitForFunction(() => document.getElementById('status').textContent.includes('notes.png'));
    assert.equal((await status(page))[1], 'err');
    assert.equal(await page.$eval('#sheet', c => c.height), 4);
    assert.ok(!calls.some(c => c[1] === 'savePng'));
});
